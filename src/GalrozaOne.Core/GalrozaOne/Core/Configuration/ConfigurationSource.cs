/*
 * Flag values naming where a configuration value came from, plus interfaces exposing that source
 * alone or with a typed value.
 */
using GalrozaOne.Annotations;
using JetBrains.Annotations;
using System;

namespace GalrozaOne.Core.Configuration
{
	[Flags]
	public enum ConfigurationSource
	{
		None = 0,
		Default = 0,
		Local = 1 << 0,
		/// <summary>
		/// Remote reuses Local's bit, so a value flagged with one also tests as the other.
		/// </summary>
		Remote = Local,
		Strategy = 1 << 1,
		Account = 1 << 4,
		User = 1 << 2,
	}

	public interface IConfigurationValue
	{
		ConfigurationSource Source { get; }
	};

	public interface IConfigurationValue<out TValue> : IConfigurationValue
	{
		[UsedImplicitly]
		TValue Value { get; }
	}
}
