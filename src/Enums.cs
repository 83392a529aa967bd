using UnityEngine;

/// Size class of a unit; the int value indexes the per-size tables.
public enum EUnitSize { Small, Medium, Large, Boss }

/// How a unit moves: on the ground along paths, or through the air.
public enum EUnitType { Ground, Air }

/// Speed class of a unit.
public enum EUnitSpeed { Normal, Slow, Fast }

/// How a value layer blends onto the values beneath it.
public enum EValueBlendMath { None, Mix, Add, Subtract, Modulate, Intensity, Saturation, Max, Min, Colorize, ClampLower, ClampUpper }

/// Where a colour's greyscale goes on output; None and Normal both leave the channels as they are.
public enum EColorChannelOutputMethods { None, Normal = None, MoveGreyscaleToAlpha, MoveGreyscaleToRed, MoveGreyscaleToGreen, MoveGreyscaleToBlue }

/// Which stream of a value a specialty function modifies.
public enum EStreamToModify { Auto, Original, Stack, Final }

/// How a launcher sends its projectile to the target.
public enum EProjectileLaunchMethod { Standard, Teleport }
