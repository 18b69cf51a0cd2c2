// Stand-in for the VB6 migration tool's runtime library, written from its callers in this project:
// the markers the tool puts on migrated classes and methods. Nothing reads them at run time.
using System;

namespace CodeArchitects.VB6Library
{
    // The VB6 ProgID ("Project.Class") of a migrated class.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class VB6ObjectAttribute : Attribute
    {
        public VB6ObjectAttribute(string progID)
        {
        }
    }

    // The VB6 default values of a method's optional parameters, or a mark on an overload the tool generated.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class VB6AnnotationAttribute : Attribute
    {
        public object[] ParamDefaultValues { get; set; }
        public bool GeneratedOverload { get; set; }
    }
}
