namespace App.Core
{
  using System;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;
  using System.Threading.Tasks;

  public class OperationTimer
  {
    public static void Measure(Action action, [CallerMemberName] string operationName = "")
    {
      var stopwatch = new Stopwatch();
      stopwatch.Start();
      action.Invoke();
      stopwatch.Stop();
      Console.WriteLine(operationName + br.Messages.c() + stopwatch.ElapsedMilliseconds.ToString() + " ms.");
    }

    public static async Task MeasureAsync(Task task, [CallerMemberName] string operationName = "")
    {
      var stopwatch = new Stopwatch();
      stopwatch.Start();
      await task;
      stopwatch.Stop();
      Console.WriteLine(operationName + br.Messages.c() + stopwatch.ElapsedMilliseconds.ToString() + " ms.");
    }
  }
}
