/*
 * Gathers Parameter objects and matches command-line arguments against them. Parameters add
 * themselves to a parser when constructed, to Instance when none is given. A parser may chain to
 * another, whose parameters are tried after its own. Parse offers each argument to the parameters
 * in order, and the first one that accepts it takes it. The result is true only if every argument
 * was accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Utility;
namespace GalrozaOne.CommandLine
{
    public class ArgumentsParser : IEnumerable<Parameter>
    {
        private static ArgumentsParser instance;
        private readonly ArgumentsParser chainedParser;

        private readonly IList<Parameter> parameters = new List<Parameter>();

        public ArgumentsParser(ArgumentsParser chain = null)
        {
            chainedParser = chain;
        }

        public static ArgumentsParser Instance => instance ?? (instance = new());

        private static readonly ArgumentsParser fallback = new(null);
        public static ArgumentsParser Fallback => fallback;

        public void Add(Parameter parameter)
        {
            parameters.Add(parameter);
        }

        public bool Parse(IEnumerable<string> args)
        {
            var parameters = GetAllParameters().Read();
            // The non-short-circuit & keeps parsing the remaining arguments after one is rejected,
            // so later options are still applied. An empty argument list yields true.
            return args.Aggregate(true, (b, s) => parameters.Any(p => p.Parse(s)) & b);
        }

        public bool Parse(string commandLine)
        {
            return Parse(commandLine.ParseArguments());
        }

        public bool Parse()
        {
            // Skip(1) drops the program path that Environment.CommandLine starts with.
            return Parse(Environment.CommandLine.ParseArguments().Skip(1).Read());
        }

        private IEnumerable<Parameter> GetAllParameters()
        {
            IEnumerable<Parameter> result = parameters;
            // The chain is followed recursively, so parameters of parsers further down the chain
            // come last.
            if (chainedParser != null)
                result = result.Concat(chainedParser.GetAllParameters());
            return result;
        }

        public IEnumerator<Parameter> GetEnumerator()
        {
            return parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
