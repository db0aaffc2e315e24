/*
 * Plain .NET attribute with no members; it carries no data and only marks what it decorates.
 */
using System;

public class ClassListAttribute : Attribute
{
}
