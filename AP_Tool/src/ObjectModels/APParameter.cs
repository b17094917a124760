/*
 * Holds one parameter's identity, data type, value, hex text, instance and type number. When the
 * type number is positive, the constructor looks up a type entry through APDDParameterTypes and
 * may rename the supplied APParameterId's description to that entry's name.
 */
using System;

namespace AP_Tool.ObjectModels
{
    public class APParameterId
    {
        /// <summary>
        /// Backing value for ID; the description's backing field is public, so it can be changed
        /// without going through Description.
        /// </summary>
        uint _id;
        public string _description;
        public APParameterId(uint id,string description)
        {
            _id = id;
            _description = description;
        }

        public uint ID { get => _id; set => _id = value; }
        public string Description { get=>_description; set => _description = value; }
    }

    public class APParameter
    {

        public APParameterId ID;
        public string DataType;
        public object Value;
        public string HexValue;
        public int Instance;
        public int Type;

        public APParameter(APParameterId id, int instance, string datatype, Object value, string hexvalue,int type)
        {
            this.ID = id;
            this.Instance = instance;
            this.DataType = datatype;
            this.Value = value;
            this.HexValue = hexvalue;
            this.Type = type; //Exists Type for Actual Parameter value
            // A type of zero or less skips the lookup, so the description passed in with the id
            // stays as it is.
            if (Type > 0)
            {
                APDDParameterType parameterType = APDDParameterTypes.GetParameterType(Type);
                if (parameterType != null)
                {
                    // The name is used only if the lookup returns an entry whose TypeId equals the
                    // requested type; a null result or a mismatched id leaves the description
                    // unchanged.
                    if (parameterType.TypeId == Type)
                    {
                        // This writes to the APParameterId object the caller passed in, so every
                        // other holder of that same object sees the new description too.
                        this.ID.Description = parameterType.TypeName;
                    }
                }
            }
        }
    }
}
