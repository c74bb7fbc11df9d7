/*
 * Flags enum with distinct bits, so Decimal and Binary can be combined as 3.
 */
namespace GalrozaOne.Dimensional;

[Flags]
public enum SIPrefixType
{
    Decimal = 1,
    Binary = 2,
}
