/*
 * Declares lookups from algorithm text to a name and an algorithm set.
 */
namespace GalrozaOne.Scram.Authentication;

public interface IScramFactory
{
    string GetAlgorithmName(string algorithm);

    IScramAlgorithms GetAlgorithms(string algorithms);
}
