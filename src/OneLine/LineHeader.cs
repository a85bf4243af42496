/*
 * Lists the header modes for a line: none or short.
 */
using UnityEngine;

namespace OneLine
{
    public enum LineHeader
    {
        None,
        Short
    }
}
