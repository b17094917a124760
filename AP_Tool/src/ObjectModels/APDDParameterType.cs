using System;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Represents an enum value description of a APDD parameter type (Deprecated!).
    /// </summary>
    /// <remarks>
    /// This class represents a object containing the description of the APDD Parameter Type id, used within the APDD Dublicate Parameter block.
    /// This type is deprecated and marked as "Reserved".
    /// </remarks>
    public class APDDParameterType
    {
        /// <summary>
        /// The backing field is private, but typeName and description are public fields, so callers
        /// can bypass the properties for those two.
        /// </summary>
        private int typeId;
        /// <summary>
        /// Represents the name of the type.
        /// </summary>
        public string typeName;
        /// <summary>
        /// Represents the explanation of the specified APDD node (Only for Tool).
        /// </summary>
        public string description;

        /// <summary>
        /// Creates an instance of <see cref="APDDParameterType"/> with default values.
        /// </summary>
        public APDDParameterType()
        {
            // Parameterless instances stand for the reserved placeholder type. Id 0 and the "-"
            // name mark an entry that does not need to be assigned.
            this.TypeId = 0;
            this.TypeName = "-";
            this.Description = "Reserved for single instances. Not required to assign this type.";
        }

        /// <summary>
        /// Creates an instance of <see cref="APDDParameterType"/> with user specified values.
        /// </summary>
        /// <param name="type_id">Type ID number</param>
        /// <param name="name">Type Name</param>
        /// <param name="description">Type Description</param>
        public APDDParameterType(int type_id, string name, string description)
        {
            // No validation is done here. A null name or description is stored as given.
            this.TypeId = type_id;
            this.TypeName = name;
            this.Description = description;
        }

        /// <summary>
        /// Represents the ID of the APDD node type.
        /// </summary>
        public int TypeId { get { return typeId; } set { typeId = value; } }
        /// <summary>
        /// Represents the name of the APDD node type.
        /// </summary>
        public string TypeName { get { return typeName; } set { typeName = value; } }
        /// <summary>
        /// Represents the description of the APDD node type.
        /// </summary>
        public string Description { get { return description; } set { description = value; } }
    }
}
