// Stand-in for the OneLine editor asset, not its code: the attribute that asks the inspector to draw
// a field on one line. There is no inspector here, so it only marks the field.
using System;

namespace OneLine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class OneLineAttribute : Attribute
    {
    }
}
