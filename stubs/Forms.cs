// Stand-in for System.Windows.Forms, which .NET on Linux lacks: the one message box the game
// shows writes its text to standard error instead.
using System;

namespace System.Windows.Forms
{
    public static class MessageBox
    {
        public static void Show(string text)
        {
            Console.Error.WriteLine(text);
        }
    }
}
