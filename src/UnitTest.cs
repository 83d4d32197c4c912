using RENMETIX;
using System;

/// <summary>
/// An attribute that marks a method as a unit test.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class UnitTest : RENMETIX.NoStrip
{
}
