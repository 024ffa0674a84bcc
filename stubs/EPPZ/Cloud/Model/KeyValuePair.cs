// Stands in for the eppz! Cloud plugin's KeyValuePair model: a registered key of the key-value
// store and the kind of value it holds.
using System;

namespace EPPZ.Cloud.Model
{
    [Serializable]
    public class KeyValuePair
    {
        public enum Type
        {
            String,
            Float,
            Int,
            Bool
        }

        public string key;
    }
}
