using System;

/// <summary>
/// Marks a movement behaviour that every CommonMovementController registers by itself on
/// initialization, without the subclass adding it to its table.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class MovementBehaviourAttribute : Attribute
{
}
