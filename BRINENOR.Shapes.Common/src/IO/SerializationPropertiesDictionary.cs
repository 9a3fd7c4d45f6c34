/*
 * Dictionary from string keys to arbitrary values, with no extra behaviour.
 */
using System.Collections.Generic;

namespace BRINENOR.Shapes.Common.IO
{
    public class SerializationPropertiesDictionary : Dictionary<string, object>
    {
    }
}
