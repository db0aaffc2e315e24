/*
 * Declares a bit-flag enum whose only flag, Online, is bit 1.
 */
using System;
using UnityEngine;

public class DebugLogFilter
{
    [FlagsAttribute]
    public enum Flags : int
    {
        Online = 1,
    };
}
