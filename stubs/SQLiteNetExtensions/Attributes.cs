// Stand-in for SQLiteNetExtensions' relationship attributes. They derive from sqlite-net's IgnoreAttribute,
// so CreateTable leaves these properties out (no relationship is read or written through them).
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    public enum CascadeOperation { All }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute { }

    public class OneToManyAttribute : RelationshipAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    public class ManyToOneAttribute : RelationshipAttribute
    {
        public ManyToOneAttribute(string foreignKey = null, string inverseProperty = null) { }
    }

    public class ManyToManyAttribute : RelationshipAttribute
    {
        public ManyToManyAttribute(Type intermediateType, string inverseForeignKey = null, string inverseProperty = null) { }
    }
}
