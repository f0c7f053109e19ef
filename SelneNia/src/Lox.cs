/*
 * Holds the process-wide synchronisation objects as static fields grouped by area. Manual-reset
 * events act as gates that stay open until someone calls Reset, and the Enqueue methods register
 * one-shot thread-pool callbacks that fire when a gate is open; auto-reset events let one waiter
 * through per Set. SDTI.Queue and SDTI.Finished bracket a single-writer section, named semaphores
 * cap concurrent server, database, table and index work, and SpinToWin is the back-off used while
 * polling.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;

using SelneNiaCore;
using SelneNia.Core;

/// <summary>
/// This class provides a container for all locks used in the system.
/// </summary>
public static class Lox
{
  private static readonly BBS.TracerX.Logger LogX = Log.X(Log.LogSources.MultithreadManagement);

  public static class SDTI
  {
    #region Locks and Waithhandles
    public static ManualResetEvent Save = new ManualResetEvent(true);
    public static ManualResetEvent Fill = new ManualResetEvent(true);
    private static readonly AutoResetEvent WriteQueue = new AutoResetEvent(true);
    #endregion

    #region Manage Runtime Queue
    public static void Queue(string name)
    {
      // Polls in 100 ms slices, yielding between attempts; a successful wait consumes the
      // auto-reset signal, so only one caller gets through until Finished sets it again. Every
      // Queue must be matched by Finished, or later callers loop forever.
      while (!WriteQueue.WaitOne(100, true))
        Lox.SpinToWin();

      WriteQueue.Reset();
    }

    public static void Finished(string name)
    {
      WriteQueue.Set();
    }
    #endregion

    public static void EnqueueSaveCallback(WaitOrTimerCallback callbackMethod, object state)
    {
      LogX.Info("SDTI.RegisterPostSave " + callbackMethod.Method.Name);
      // Timeout -1 waits indefinitely and executeOnlyOnce is true, so the callback runs once;
      // because Save starts signalled, it runs at once unless Save has been Reset.
      ThreadPool.RegisterWaitForSingleObject(Lox.SDTI.Save, callbackMethod, state, -1, true);
    }

    public static void EnqueueFillCallback(WaitOrTimerCallback callbackMethod, object state)
    {
      LogX.Info("SDTI.RegisterPostFill " + callbackMethod.Method.Name);
      ThreadPool.RegisterWaitForSingleObject(Lox.SDTI.Fill, callbackMethod, state, -1, true);
    }

    /// <summary>
    /// Named semaphores are system-wide: if one with this name already exists it is opened as it is
    /// and these configured counts are not applied.
    /// </summary>
    public static Semaphore GateServer   = new Semaphore(Cfg.GetI(Cfg.Key.ConcurrentServerOperations), Cfg.GetI(Cfg.Key.ConcurrentServerOperations), "SDTIServerGate");
    public static Semaphore GateDatabase = new Semaphore(Cfg.GetI(Cfg.Key.ConcurrentDatabaseOperations), Cfg.GetI(Cfg.Key.ConcurrentDatabaseOperations), "SDTIDatabaseGate");
    public static Semaphore GateTable    = new Semaphore(Cfg.GetI(Cfg.Key.ConcurrentTableOperations), Cfg.GetI(Cfg.Key.ConcurrentTableOperations), "SDTITableGate");
    public static Semaphore GateIndex    = new Semaphore(Cfg.GetI(Cfg.Key.ConcurrentIndexOperations), Cfg.GetI(Cfg.Key.ConcurrentIndexOperations), "SDTIIndexGate");
  }

  public static class ScheduleInvokeBaton
  {
    /// <summary>
    /// Starts unsignalled, unlike the other gates, so waiters block until something calls Set.
    /// </summary>
    public static ManualResetEvent Hold = new ManualResetEvent(false);
  }

  public static class ToDo
  {
    public static ManualResetEvent Hold = new ManualResetEvent(true);
  }

  public static class Forecast
  {
    public static ManualResetEvent HoldToForecast = new ManualResetEvent(true);
    public static ManualResetEvent HoldForForecast = new ManualResetEvent(true);

    public static void EnqueueForcast(WaitOrTimerCallback callbackMethod, object state)
    {
      LogX.Info("Register" + callbackMethod.Target);
      ThreadPool.RegisterWaitForSingleObject(Lox.Forecast.HoldToForecast, callbackMethod, state, -1, true);
    }

    public static void EnqueueForecastComplete(WaitOrTimerCallback callbackMethod, object state)
    {
      LogX.Info("Register" + callbackMethod.Target);
      ThreadPool.RegisterWaitForSingleObject(Lox.Forecast.HoldForForecast, callbackMethod, state, -1, true);
    }
  }

  public static class Connection
  {
    public static ManualResetEvent Hold = new ManualResetEvent(true);

    public static void EnqueueConnected(WaitOrTimerCallback callbackMethod, object state)
    {
      LogX.Info("Register" + callbackMethod.Target);
      ThreadPool.RegisterWaitForSingleObject(Lox.Connection.Hold, callbackMethod, state, -1, true);
    }
  }

  public static class FragProgress
  {
    /// <summary>
    /// Auto-reset and initially signalled: the first waiter passes, then each Set releases exactly
    /// one waiter.
    /// </summary>
    public static AutoResetEvent Hold = new AutoResetEvent(true);
  }

  public static class UI
  {
    public static AutoResetEvent Pump = new AutoResetEvent(true);
    public static AutoResetEvent Poll = new AutoResetEvent(true);
  }

  [DllImport("kernel32", SetLastError = false, ExactSpelling = true)]
  public static extern void SwitchToThread();

  private static readonly bool IsSingleCpuMachine = (Environment.ProcessorCount == 1);

  /// <summary>
  /// This method transparently runs SwitchToThread or Thread.Sleep, depending.
  /// Use it exactly like you would use Thread.Sleep, but without any milliseconds parameter.
  /// Use only in null bodied while or for loops awaiting a transition of a flag.
  /// </summary>
  public static void SpinToWin()
  {
    // On a single processor, SwitchToThread hands the rest of the time slice to another ready
    // thread; with several processors, Sleep(1) pauses the caller briefly instead.
    if (IsSingleCpuMachine)
      SwitchToThread();
    else
      Thread.Sleep(1);
  }
}
