// Stand-in for the FIGlet library's FIGfonts (FIGlet banner text, not served by a package registry):
// the type whose assembly and namespace hold the embedded fonts ("small.zip": FIGlet/Fonts/small.flf,
// zipped at build time).
namespace FIGlet;

public static class FIGfonts
{
}
