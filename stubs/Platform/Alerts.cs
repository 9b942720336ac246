// Stand-in of the phone's platform (stubs/Platform): runs the app headless; see README.
using System.Reflection;
using Microsoft.Maui.Controls.Internals;
namespace FacebookLivePrinter.Platform;

// Scripted "user": answers DisplayAlert / ActionSheet / Prompt.
public sealed class ScriptedUser
{
    public readonly Queue<object?> Answers = new();   // bool for alerts, string for sheets/prompts
    public readonly Queue<string> FilePicks = new();  // the files the user picks, in order
    public readonly List<string> Log = new();
    public Action<string>? Echo;                      // where the log is also printed (the example: the console)
    public void Print(string s) { lock (Log) Log.Add(s); Echo?.Invoke(s); }

    public bool Alert(Page p, AlertArguments a)
    {
        var yes = Answers.TryDequeue(out var v) ? (bool)v! : true;   // default: accept
        Print($"alert '{a.Title}': {a.Message} [{a.Accept}/{a.Cancel}] -> {(yes ? a.Accept ?? a.Cancel : a.Cancel)}");
        return yes;
    }
    public string? Sheet(Page p, ActionSheetArguments a)
    {
        var ans = Answers.TryDequeue(out var v) ? (string?)v : a.Buttons.FirstOrDefault() ?? a.Cancel;
        Print($"sheet '{a.Title}': [{string.Join(",", a.Buttons)}] -> {ans}");
        return ans;
    }
    public string? Prompt(Page p, PromptArguments a)
    {
        var ans = Answers.TryDequeue(out var v) ? (string?)v : a.InitialValue ?? "";
        Print($"prompt '{a.Title}': {a.Message} -> {ans}");
        return ans;
    }

}

// Implements the internal Microsoft.Maui.Controls.Platform.IAlertManagerSubscription.
public class AlertSubscriptionProxy : DispatchProxy
{
    public static readonly Type Interface = typeof(Page).Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManagerSubscription", throwOnError: true)!;
    public ScriptedUser User = null!;
    public static object Create(ScriptedUser u)
    {
        var p = DispatchProxy.Create(Interface, typeof(AlertSubscriptionProxy));
        ((AlertSubscriptionProxy)p).User = u;
        return p;
    }
    protected override object? Invoke(MethodInfo? m, object?[]? a)
    {
        switch (m!.Name)
        {
            case "OnAlertRequested": { var x = (AlertArguments)a![1]!; x.SetResult(User.Alert((Page)a[0]!, x)); break; }
            case "OnActionSheetRequested": { var x = (ActionSheetArguments)a![1]!; x.SetResult(User.Sheet((Page)a[0]!, x)); break; }
            case "OnPromptRequested": { var x = (PromptArguments)a![1]!; x.SetResult(User.Prompt((Page)a[0]!, x)); break; }
        }
        return null;   // OnPageBusy etc.
    }
}

// MauiContext.Services wrapper: serves the subscription, everything else from the app's container.
public sealed class HostServices(IServiceProvider inner, object alertSubscription) : IServiceProvider
{
    public object? GetService(Type t) => t == AlertSubscriptionProxy.Interface ? alertSubscription : inner.GetService(t);
}