// Stand-in for MvvmCross.Platform.Platform.IMvxTextSerializer (MvvmCross 5).
using System;

namespace MvvmCross.Platform.Platform
{
    /// <summary>Turns objects into text and back.</summary>
    public interface IMvxTextSerializer
    {
        T DeserializeObject<T>(string aInputText);
        object DeserializeObject(Type aType, string aInputText);
        string SerializeObject(object aToSerialise);
    }
}
