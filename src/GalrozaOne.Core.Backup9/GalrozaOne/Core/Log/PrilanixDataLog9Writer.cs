using GalrozaOne.Aspect;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace GalrozaOne.Core.Log
{
	/// <summary>
	/// Writes log to Prilanix
	/// </summary>
	/// <seealso cref="GalrozaOne.Log.ILog9Writer" />
	[LightDispose]
	public class PrilanixDataLog9Writer : ILog9Writer, IDisposable, IAutoDisposable
	{
		private IDataPrilanixApi9? _service;
		private PrilanixApi9Client? _client;

		/// <summary>
		/// Initializes a new instance of the <see cref="PrilanixDataLog9Writer"/> class.
		/// </summary>
		/// <param name="coreAccountConfiguration">The core account configuration.</param>
		/// <param name="parameters">The parameters.</param>
		public PrilanixDataLog9Writer(ICoreAccountConfiguration coreAccountConfiguration, PrilanixClientParameters parameters)
		{
			// Loading here means the writer can send entries before any change notification
			// arrives.
			Load(coreAccountConfiguration, parameters);
			// Every later change to the account configuration rebuilds the client and service from
			// the same parameters; this instance is passed as the subscription state.
			coreAccountConfiguration.ChangeNotification.Add((sender, args) => Load(coreAccountConfiguration, parameters), referenceOverride: this);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PrilanixDataLog9Writer"/> class that writes with a credential
		/// (the agent's, as the engine gets it) to the given servers.
		/// </summary>
		/// <param name="credential">The credential.</param>
		/// <param name="serverNodes">The server nodes.</param>
		/// <param name="parameters">The parameters.</param>
		public PrilanixDataLog9Writer(ICredential credential, IEnumerable<ServerNode> serverNodes, PrilanixClientParameters parameters)
		{
			_client = PrilanixApi9Client.Create(new PrilanixApi9ClientParameters((ICredentialsSet)credential, serverNodes), parameters);
			_service = _client.AsService<IDataPrilanixApi9>();
		}

		/// <summary>
		/// Gets the minimum log level this writer is interested in.
		/// </summary>
		/// <value>
		/// The minimum level.
		/// </value>
		public Log9Level MinimumLevel => Log9Level.Data;

		/// <summary>
		/// Loads the specified core account configuration.
		/// </summary>
		/// <param name="coreAccountConfiguration">The core account configuration.</param>
		/// <param name="parameters">The parameters.</param>
		public void Load(ICoreAccountConfiguration coreAccountConfiguration, PrilanixClientParameters parameters)
		{
			Load(coreAccountConfiguration.CoreAccount, coreAccountConfiguration.CoreAccountServerNodes, parameters);
		}

		/// <summary>
		/// Loads the specified core account.
		/// </summary>
		/// <param name="coreAccount">The core account.</param>
		/// <param name="serverNodes">The server nodes.</param>
		/// <param name="parameters">The parameters.</param>
		public void Load(CoreAccount? coreAccount, ServerNodes? serverNodes, PrilanixClientParameters parameters)
		{
			if (coreAccount == null)
			{
				// Clearing the service is what switches Write into its discard mode.
				_service = null;
				return;
			}
			// A new client is built from the current account and server nodes on each load, and
			// the service proxy is taken from that client.
			_client = PrilanixApi9Client.Create(coreAccount, serverNodes, parameters);
			_service = _client.AsService<IDataPrilanixApi9>();
		}

		#region IAutoDisposable Members

		/// <summary>
		/// Lights the dispose.
		/// </summary>
		/// <param name="final">if set to <c>true</c> [final].</param>
		void IAutoDisposable.LightDispose(bool final)
		{
			// Releases the client created by the most recent load.
			_client.SafeDispose();
		}

		#endregion

		/// <summary>
		/// Flushes this instance.
		/// </summary>
		public void Flush()
		{
		}

		/// <summary>
		/// Writes the specified entries.
		/// </summary>
		/// <param name="entries">The entries.</param>
		public void Write(IEnumerable<Log9Entry> entries)
		{
			// While no account is configured, entries are dropped rather than queued, so nothing
			// written in that period is ever sent.
			if (_service == null)
				return;
			// The entries are materialized once, so the sequence is enumerated a single time and
			// an empty batch never reaches the remote service.
			var array = entries.ToArray();
			if(array.Length==0)
				return;
			_service.WriteData(array);
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			this.DisposeSurrogate();
		}
	}
}
