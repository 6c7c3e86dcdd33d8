// Stand-in for the NativeShare plug-in: prints what is shared to the host's screen.
using Stubs;

public class NativeShare
{
    private string subject = string.Empty, title = string.Empty, text = string.Empty;

    public NativeShare SetSubject(string subject) { this.subject = subject; return this; }
    public NativeShare SetTitle(string title) { this.title = title; return this; }
    public NativeShare SetText(string text) { this.text = text; return this; }

    public void Share()
    {
        World.Current.Out.WriteLine("shared: " + title + " | " + subject + " | " + text);
    }
}
