/*
 * Checks how ArgumentsParser fills the parameters that register with it through their
 * constructors: both the --name=value and /name:value forms, an unknown option, and a parser
 * chained to a fallback one.
 */
using GalrozaOne.CommandLine;
using Xunit;

namespace GalrozaOne.Tests.Common;

public class ArgumentsParserTests
{
    [Fact]
    public void ReadsTheEngineOptionsAsTheCommandLineGivesThem()
    {
        var parser = new ArgumentsParser();
        var install = new BoolParameter("install", "Installs the application as a service", parser);
        var serviceName = new StringParameter("service-name", "Sets service name", parser, "arxone-backup");
        var pid = new IntParameter("parent-pid", "Parent PID", parser);

        Assert.True(parser.Parse("--install --service-name=galroza-test /parent-pid:42"));

        Assert.True(install.Value);
        Assert.Equal("galroza-test", serviceName.Value);
        Assert.Equal(42, pid.Value);
    }

    [Fact]
    public void AnUnknownOptionFailsTheParseButOthersAreStillRead()
    {
        var parser = new ArgumentsParser();
        var verbose = new BoolParameter("verbose", "Verbose", parser, true);

        // Parse returns false because of --unknown, yet --no-verbose still turns a flag that
        // defaults to true into false.
        Assert.False(parser.Parse(new[] { "--unknown", "--no-verbose" }));
        Assert.False(verbose.Value);
    }

    [Fact]
    public void AChainedParserOffersItsOwnParameters()
    {
        var fallback = new ArgumentsParser();
        var parentPid = new IntParameter("parent-pid", "Parent PID", fallback);
        // The parameter is registered only with the fallback, so this parse can succeed only if
        // the chained parser consults its fallback.
        var parser = new ArgumentsParser(fallback);

        Assert.True(parser.Parse(new[] { "--parent-pid=7" }));
        Assert.Equal(7, parentPid.Value);
    }
}
