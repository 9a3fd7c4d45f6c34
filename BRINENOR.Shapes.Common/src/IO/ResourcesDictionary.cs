/*
 * String-to-string dictionary with no added behaviour; keys compare ordinally and case-sensitively
 * by default.
 */
using System.Collections.Generic;

namespace BRINENOR.Shapes.Common.IO
{
    public class ResourcesDictionary : Dictionary<string, string>
    {
    }
}
