/*
 * Merges every local scheduled-task provider that the platform offers and that loads into one
 * provider. Providers are built on first use, cached, and sorted with the highest priority first.
 * Capability flags hold only when every provider has them, and listing joins all providers' tasks.
 * Creation goes to the top provider, while deletion and next-run lookups go to the first provider
 * that owns each task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalrozaOne.Scheduler;
using GalrozaOne.Unix.Scheduler;
using GalrozaOne.Unix.Scheduler.Crontab;
using GalrozaOne.Utility;
using JetBrains.Annotations;

#nullable enable
internal sealed class RawCrontabLine(string text) : CrontabLine
{
  private readonly string line = text;

  public override IEnumerable<string> GetLines(CrontabFormatting formatting, bool option, Func<CrontabScheduledTask, string> getTaskName)
  {
    yield return this.line;
  }
}

[UsedImplicitly]
internal sealed class CrondirTaskProvider : IScheduledTaskProvider, ICrondirScheduledTaskProvider
{
  private IReadOnlyList<ILocalScheduledTaskProvider>? taskProviders;

  public bool CanLimitTasks
  {
    get => this.GetTaskProviders().All(provider => provider.CanLimitTasks);
  }

  public bool CanStartWhenAvailable
  {
    get
    {
      return this.GetTaskProviders().All(provider => provider.CanStartWhenAvailable);
    }
  }

  public string? Crondir
  {
    get
    {
      return this.GetTaskProviders().OfType<ICrondirScheduledTaskProvider>().Select(provider => provider.Crondir).Where(crondir => crondir != null).FirstOrDefault();
    }
  }

  private IReadOnlyList<ILocalScheduledTaskProvider> GetTaskProviders()
  {
    // The list is built once and reused, so later calls do not run Load again.
    return this.taskProviders ?? (this.taskProviders = this.LoadTaskProviders());
  }

  private IReadOnlyList<ILocalScheduledTaskProvider> LoadTaskProviders()
  {
    // Null instances from failed construction are dropped, only providers whose Load returns true
    // stay, and descending Priority puts the preferred provider at index 0.
    return EnumerableExtensions.WhereNonNull(GalrozaOne.Information.Platform.PlatformProvider.GetImplementations<ILocalScheduledTaskProvider>().Select(CreateProvider)).Cast<ILocalScheduledTaskProvider>().Where(provider => provider.Load()).OrderByDescending(provider => provider.Priority).List();
  }

  private static object? CreateProvider(Type type)
  {
    try
    {
      return Activator.CreateInstance(type);
    }
    catch (TargetInvocationException ex) when (ex.InnerException is PlatformNotSupportedException)
    {
      return null;
    }
    catch (PlatformNotSupportedException)
    {
      return null;
    }
  }

  public IEnumerable<ScheduledTask> GetTasks()
  {
    return this.GetTaskProviders().SelectMany(provider => provider.GetTasks());
  }

  public void Create(string name, string description, string command, params ScheduledTask[] tasks)
  {
    // If no provider loaded, indexing 0 throws.
    this.GetTaskProviders()[0].Create(name, description, command, GetTaskName, tasks);
  }

  private static string GetTaskName(CrontabScheduledTask task)
  {
    // A 2:30 start gives "arxone-2-30", and the minutes are not zero-padded.
    return $"arxone-{task.StartHourOfDay.Hours}-{task.StartHourOfDay.Minutes}";
  }

  public bool Delete(params ScheduledTask[] tasks)
  {
    bool result = true;
    // Tasks are grouped by owning provider, so each provider receives one Delete call.
    foreach (IGrouping<ILocalScheduledTaskProvider, ScheduledTask> @group in tasks.Select(task => new
    {
      Task = task,
      Provider = this.GetTaskProviders().FirstOrDefault(provider => provider.Owns(task))
    }).GroupBy(pair => pair.Provider, pair => pair.Task))
      result = @group.Key.Delete(@group.ToArray()) && result;
    return result;
  }

  public DateTime? GetNextSchedule(ScheduledTask task, DateTime? from)
  {
    // Returns null when no provider owns the task.
    return this.GetTaskProviders().FirstOrDefault(provider => provider.Owns(task))?.GetNextSchedule(task, from);
  }
}
