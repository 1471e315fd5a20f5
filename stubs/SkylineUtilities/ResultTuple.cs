// Stand-in for the Skyline utilities library (not available here).
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.SkylineUtilities
{
    /// <summary>Either a result or an error.</summary>
    public class ResultTuple<T>
    {
        public ResultTuple(T result)
        {
            Result = result;
        }

        public ResultTuple(Error error)
        {
            Error = error;
        }

        public T Result { get; }

        public Error Error { get; }

        public bool HasError => Error != null;
    }
}
