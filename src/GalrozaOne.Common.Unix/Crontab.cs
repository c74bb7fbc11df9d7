using System;
using System.Collections;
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

  /// <summary>
  /// This is true only when every loaded provider supports it, and it is also true when none
  /// loaded.
  /// </summary>
  public bool CanLimitTasks
  {
    get => ((IEnumerable<ILocalScheduledTaskProvider>) this.GetTaskProviders()).All<ILocalScheduledTaskProvider>((Func<ILocalScheduledTaskProvider, bool>) (provider => provider.CanLimitTasks));
  }

  public bool CanStartWhenAvailable
  {
    get
    {
      return ((IEnumerable<ILocalScheduledTaskProvider>) this.GetTaskProviders()).All<ILocalScheduledTaskProvider>((Func<ILocalScheduledTaskProvider, bool>) (provider => provider.CanStartWhenAvailable));
    }
  }

  public string? Crondir
  {
    get
    {
      // This returns the first non-null Crondir in priority order, or null if there is none.
      return ((IEnumerable<string>) ((IEnumerable<ICrondirScheduledTaskProvider>) ((IEnumerable) this.GetTaskProviders()).OfType<ICrondirScheduledTaskProvider>()).Select<ICrondirScheduledTaskProvider, string> ((Func<ICrondirScheduledTaskProvider, string>) (provider => provider.Crondir)).Where<string>((Func<string, bool>) (crondir => crondir != null))).FirstOrDefault<string>();
    }
  }

  private IReadOnlyList<ILocalScheduledTaskProvider> GetTaskProviders()
  {
    // The provider list is built once on first use and cached for this instance.
    return this.taskProviders ?? (this.taskProviders = this.LoadTaskProviders());
  }

  private IReadOnlyList<ILocalScheduledTaskProvider> LoadTaskProviders()
  {
    // Types that throw PlatformNotSupportedException become null and are dropped, and so are
    // providers whose Load returns false. The rest are sorted by descending Priority, so index 0
    // is the preferred back-end.
    return ((IEnumerable<ILocalScheduledTaskProvider>) ((IEnumerable<object>) EnumerableExtensions.WhereNonNull<object>(((IEnumerable<Type>) GalrozaOne.Information.Platform.PlatformProvider.GetImplementations<ILocalScheduledTaskProvider>()).Select<Type, object>(new Func<Type, object>(CrondirTaskProvider.CreateProvider)))).Cast<ILocalScheduledTaskProvider>()).Where<ILocalScheduledTaskProvider>((Func<ILocalScheduledTaskProvider, bool>) (provider => provider.Load())).OrderByDescending<ILocalScheduledTaskProvider, int>((Func<ILocalScheduledTaskProvider, int>) (provider => provider.Priority)).List<ILocalScheduledTaskProvider>();
  }

  private static object? CreateProvider(Type type)
  {
    try
    {
      return Activator.CreateInstance(type);
    }
    catch (TargetInvocationException ex) when (ex.InnerException is PlatformNotSupportedException)
    {
      return (object) null;
    }
    catch (PlatformNotSupportedException)
    {
      return (object) null;
    }
  }

  public IEnumerable<ScheduledTask> GetTasks()
  {
    return ((IEnumerable<ILocalScheduledTaskProvider>) this.GetTaskProviders()).SelectMany<ILocalScheduledTaskProvider, ScheduledTask>((Func<ILocalScheduledTaskProvider, IEnumerable<ScheduledTask>>) (provider => provider.GetTasks()));
  }

  public void Create(string name, string description, string command, params ScheduledTask[] tasks)
  {
    // This always uses the highest-priority provider and throws if none loaded.
    this.GetTaskProviders()[0].Create(name, description, command, new Func<CrontabScheduledTask, string>(CrondirTaskProvider.GetTaskName), tasks);
  }

  private static string GetTaskName(CrontabScheduledTask task)
  {
    // For a start time of 2:05 this gives "arxone-2-5". Minutes are not zero-padded, and two tasks
    // with the same start time get the same name.
    return $"arxone-{task.StartHourOfDay.Hours}-{task.StartHourOfDay.Minutes}";
  }

  public bool Delete(params ScheduledTask[] tasks)
  {
    bool result = true;
    // Each task is routed to the first provider, in priority order, that owns it. A task no
    // provider owns gets a null key, and calling Delete on that group's key would throw.
    foreach (IGrouping<ILocalScheduledTaskProvider, ScheduledTask> @group in ((IEnumerable<ScheduledTask>) tasks).Select(task => new
    {
      Task = task,
      Provider = ((IEnumerable<ILocalScheduledTaskProvider>) this.GetTaskProviders()).FirstOrDefault<ILocalScheduledTaskProvider>((Func<ILocalScheduledTaskProvider, bool>) (provider => provider.Owns(task)))
    }).GroupBy(pair => pair.Provider, pair => pair.Task).Select(grouping => grouping))
      result = @group.Key.Delete(@group.ToArray<ScheduledTask>()) && result;
    return result;
  }

  public DateTime? GetNextSchedule(ScheduledTask task, DateTime? from)
  {
    // This returns null when no provider owns the task.
    return ((IEnumerable<ILocalScheduledTaskProvider>) this.GetTaskProviders()).FirstOrDefault<ILocalScheduledTaskProvider>((Func<ILocalScheduledTaskProvider, bool>) (provider => provider.Owns(task)))?.GetNextSchedule(task, from);
  }
}
