/*
 * Bit flags, so Resize and Flip combine: Resize | Flip is 3, and None is 0.
 */
using System;

namespace BRINENOR.Shapes.Common
{
    [Flags]
    public enum TransformationLockings { None = 0, Resize = 1, Flip = 2 }
}
