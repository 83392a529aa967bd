/// <summary>
/// A class to collect statical information on gameobjects as a whole
/// 
/// Eventually it should be able to iterate over all gameobjects and count where all the particles and polygons are being used
/// </summary>
public class Statistics
{

    public class StatGroup
    {


        /// <summary>
        /// Total starts at default(T), so an empty stat reports zero instances and a zero total.
        /// </summary>
        abstract public class Stat<T>
        {
            public T Total;
            public int Instances;

            abstract protected T Add(T v1, T v2);
            public void NewInstance(T value)
            {
                // Total and Instances move together so an average Total/Instances stays valid.
                Total = Add(value, Total);
                Instances++;
            }
            /// <summary>
            /// Adds a pre-summed total for several instances in one call.
            /// </summary>
            public void NewInstances(T totalValue, int numInstances)
            {
                Total = Add(totalValue, Total);
                Instances+= numInstances;
            }
            public override string ToString()
            {
                return "Stat Instances " + Instances + ", Total=" + Total;
            }

            public void AddToThis(Stat<T> stat)
            {
                Total = Add(stat.Total, Total);
                Instances += stat.Instances;
            }
        }

        public class IntStat : Stat<int>
        {
            protected override int Add(int v1, int v2)
            {
                return v1 + v2;
            }
        }
    }
}
