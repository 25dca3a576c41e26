using System;

/// <summary>
/// The build number that the build puts on each program's assembly, read back by its GetBuildNumber.
/// It is in the global namespace so that every program reaches it.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class AssemblyBuildNumber : Attribute
{
    public AssemblyBuildNumber(int value)
    {
        Value = value;
    }

    public int Value { get; }
}
