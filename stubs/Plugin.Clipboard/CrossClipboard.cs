// Stand-in for the Plugin.Clipboard library (not served by any registry), written from the app's
// callers: the Android device's clipboard, whose text the device program shows on its screen.
using System;

namespace Plugin.Clipboard
{
    public interface IClipboard
    {
        string Text { get; }

        void SetText(string text);
    }

    public static class CrossClipboard
    {
        public static IClipboard Current { get; } = new DeviceClipboard();
    }

    class DeviceClipboard : IClipboard
    {
        public string Text { get; private set; }

        public void SetText(string text) => Text = text;
    }
}
