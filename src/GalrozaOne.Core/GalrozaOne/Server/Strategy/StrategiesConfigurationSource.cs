using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Cache;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Strategy;
using GalrozaOne.Log;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Events;
using GalrozaOne.Server.Client;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Objects;
using GalrozaOne.Time;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.Strategy
{
    /// <summary>
    /// Strategies configuration
    /// </summary>
    /// <seealso cref="GalrozaOne.Core.Configuration.Stack.IConfigurationSource" />
    public abstract partial class StrategiesConfigurationSource:IConfigurationSource, IAutoDisposable
    {
        private static readonly StrategyAssignment[] EmptyAssignments=Array.Empty<StrategyAssignment>();
        /// <summary>
        /// Starting from the construction time means the first external-change check happens only 4
        /// hours after creation.
        /// </summary>
        private DateTimeOffset _refreshCheck=Now.DateTimeUtc;
        private readonly ICache<ValueTuple<CoreAccount, AccountName>, IReadOnlyCollection<StrategyData>> _strategyDataCache
            =new MemoryCache<ValueTuple<CoreAccount, AccountName>, IReadOnlyCollection<StrategyData>>(1.h());

        private readonly Func<CoreAccount, AccountName, StrategyData[]> _externalLoad;

        /// <summary>
        /// Gets the core account configuration.
        /// </summary>
        /// <value>
        /// The core account configuration.
        /// </value>
        protected ICoreAccountConfiguration CoreAccountConfiguration { get; }
        /// <summary>
        /// Gets the account name.
        /// </summary>
        /// <value>
        /// The account name.
        /// </value>
        protected virtual AccountName AccountName { get; }
        /// <summary>
        /// Gets the prilanix client parameters.
        /// </summary>
        /// <value>
        /// The prilanix client parameters.
        /// </value>
        protected PrilanixClientParameters PrilanixClientParameters { get; }

        protected virtual IServiceProvider ServiceProvider => null;

        /// <summary>
        /// Gets the strategy assignments this source is given, if any; when null they are read from the account
        /// state or from the server.
        /// </summary>
        protected virtual IEnumerable<StrategyAssignment> StrategyAssignments => null;

        /// <summary>
        /// Gets the readers.
        /// </summary>
        /// <value>
        /// The readers.
        /// </value>
        public virtual IEnumerable<IConfigurationReader> Readers => GetReaders();
        /// <summary>
        /// Gets the writer.
        /// </summary>
        /// <value>
        /// The writer.
        /// </value>
        public virtual IConfigurationWriter Writer => null;

        /// <summary>
        /// Occurs when there is an external configuration change.
        /// </summary>
        public event EventHandler ExternalChange;

        /// <summary>
        /// Initializes a new instance of the <see cref="StrategiesConfigurationSource" /> class.
        /// </summary>
        /// <param name="coreAccountConfiguration">The core account configuration.</param>
        /// <param name="prilanixClientParameters">The prilanix client parameters.</param>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="externalLoad">Function to load strategies from an external source.</param>
        protected StrategiesConfigurationSource(ICoreAccountConfiguration coreAccountConfiguration, PrilanixClientParameters prilanixClientParameters, AccountName accountName = null, Func<CoreAccount, AccountName, StrategyData[]> externalLoad = null)
        {
            _externalLoad = externalLoad;
            CoreAccountConfiguration = coreAccountConfiguration;
            PrilanixClientParameters = prilanixClientParameters;
            AccountName = accountName;
        }


        void IAutoDisposable.LightDispose(bool disposing)
        {
        }

        /// <summary>
        /// Reload this instance.
        /// </summary>
        public virtual void Reload()
        {
            InvalidateCache();
        }

        /// <summary>
        /// Invalidates the cache.
        /// </summary>
        private void InvalidateCache()
        {
            _strategyDataCache.Clear();
            _allReaders = null;
        }

        private void RefreshCheck()
        {
            // The external-change check runs at most once every 4 hours, measured from
            // construction and then from the last check; calls in between return at once, so
            // readers and strategy data stay cached until then.
            if (Now.DateTimeUtc - _refreshCheck < 4.h())
                return;
            // The timestamp is updated before raising the event so that a handler calling back
            // into the readers does not trigger the check again.
            _refreshCheck = Now.DateTimeUtc;
            // validate if there was an external change (this will call Reload)
            EventUtility.Raise(ExternalChange, this);
            // refresh not called anyone? invalidate cache then
            InvalidateCache();
        }

        protected IEnumerable<IConfigurationReader> GetReaders()
        {
            RefreshCheck();
            // Without a core account there is nothing to query, so an empty reader list is
            // returned and nothing is cached.
            if (CoreAccountConfiguration.CoreAccount == null)
                return Array.Empty<IConfigurationReader>();
            // Readers are built once and kept until the cache is invalidated; an explicit
            // AccountName given at construction takes precedence over the core account's own name.
            return _allReaders ?? (_allReaders = CreateReaders(AccountName ?? CoreAccountConfiguration.CoreAccount.AccountName));
        }

        IReadOnlyCollection<IConfigurationReader> _allReaders;

        protected virtual IReadOnlyCollection<IConfigurationReader> CreateReaders(AccountName accountName)
        {
            return GetAccountStrategyAssignments(CoreAccountConfiguration.CoreAccount, accountName, null)
                .Select(a => CreateReader(accountName, a)).Read();
        }

        protected virtual IConfigurationReader CreateReader(AccountName accountName, StrategyAssignment strategyAssignment)
            => new StrategyDataConfigurationReader((StrategyData)strategyAssignment.StrategyID, strategyAssignment.Assignee != accountName);

        private IEnumerable<StrategyAssignment> GetAccountStrategyAssignments(CoreAccount account, AccountName accountName, AccountState accountState)
            => AggregateAccountStrategyAssignments(account, accountName, accountState);

        /// <summary>
        /// Aggregates the account strategy assignments.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="accountState">State of the account.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        private IEnumerable<StrategyAssignment> AggregateAccountStrategyAssignments(CoreAccount account, AccountName accountName, AccountState accountState)
        {
            // Roaming users and missing account or name yield no assignments; they are not looked
            // up on the server.
            if(account==null || accountName==null || accountName.Type==AccountType.RoamingUser)
                return EmptyAssignments;
            IAdministrationPrilanixApi9 api = null;
            // Assignments are taken, in order, from the StrategyAssignments member, then from the
            // given account state, and only then from the server status of the account itself; the
            // server is contacted only when both earlier sources are null.
            var strategyAssignments = StrategyAssignments ?? accountState?.StrategyAssignments ?? GetApi(ref api, account).GetStatus(RequestedAccountRelation.Self, accountName, false).SingleOrDefault()?.StrategyAssignments;
            // A null result here means no source could provide assignments, which is treated as an
            // error rather than as an empty list.
            if (strategyAssignments == null)
                throw new InvalidOperationException();
            // Definitions are indexed by ID so that each assignment can be resolved; a duplicate
            // ID in the definitions makes ToDictionary throw.
            return EnsureLoaded(strategyAssignments, GetStrategyDictionary(account, accountName).ToDictionary(d => (StrategyID)d));
        }

        /// <summary>
        /// The api is created on first use and reused through the ref parameter for later calls
        /// within the same aggregation.
        /// </summary>
        private IAdministrationPrilanixApi9 GetApi(ref IAdministrationPrilanixApi9 api, CoreAccount account) => api = api ?? PrilanixApiClient.Get<IAdministrationPrilanixApi9>(account, PrilanixClientParameters, ServiceProvider);

        private static IEnumerable<StrategyAssignment> EnsureLoaded(IEnumerable<StrategyAssignment> strategyAssignments, IDictionary<StrategyID, StrategyData> strategyDictionary)
            => strategyAssignments.EnsureLoaded(sID =>
            {
                if (strategyDictionary.TryGetValue(sID, out var strategy))
                    return strategy;
                // A missing definition is logged and replaced by an empty literal strategy so that
                // one unknown strategy does not stop the other assignments from loading.
                Log9.WriteError($"Strategy {sID.Owner:q}/{sID.ID} not found");
                return StrategyData.FromValues(sID, Array.Empty<KeyValuePair<string, string>>());
            });

        /// <summary>
        /// Gets the strategy dictionary data.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="accountName">Name of the account.</param>
        /// <returns></returns>
        private IEnumerable<StrategyData> GetStrategyDictionary(CoreAccount account, AccountName accountName)
        {
            // if roaming, we should assume that all strategies are loaded by the root account... hopefully
            if (accountName.Type == AccountType.RoamingUser)
                return _strategyDataCache.Get((account, accountName.GetRoot()), StrategyDataCacheLoader);
            // Definitions are cached per (account, name) pair for one hour, independently of the
            // 4-hour external-change check.
            return _strategyDataCache.Get((account, accountName), k => GetStrategyDictionaryData(k.Item1, k.Item2));
        }

        private IReadOnlyCollection<StrategyData> GetStrategyDictionaryData(CoreAccount account, AccountName accountName)
            => _externalLoad?.Invoke(account, accountName) ?? (IReadOnlyCollection<StrategyData>)PrilanixApiClient.Get<IAdministrationPrilanixApi9>(account, PrilanixClientParameters, ServiceProvider).GetStrategyDefinitions(RequestedAccountRelation.SelfAndDescendants, accountName);

        private IReadOnlyCollection<StrategyData> StrategyDataCacheLoader((CoreAccount,AccountName) args)
        {
            var (account, accountName) = args;
            return GetStrategyDictionaryData(account, accountName);
        } 
    }
}
