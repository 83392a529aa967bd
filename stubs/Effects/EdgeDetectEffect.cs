// Stand-in for an outside camera image effect that draws black edges along the normals' outlines (the toon edges). Nothing is
// drawn; the model viewer only finds it by name and turns it on and off.
public class LandaVelEdgeDetectEffectNormals : ImageEffectBase
{
}
