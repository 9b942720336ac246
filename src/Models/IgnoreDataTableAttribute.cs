/*
 * Marker attribute that makes mdlGlobals.ToDataTable skip a property when it builds columns.
 */
namespace FacebookLivePrinter.Models;
[AttributeUsage(AttributeTargets.Property)]
public class IgnoreDataTableAttribute : Attribute
{
}
