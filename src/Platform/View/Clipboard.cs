using UnityEngine;
namespace Platform.View
{
    /// <summary>Копирование текста в системный буфер обмена.</summary>
    public static class Clipboard
    {
        public static void Copy(string text)
        {
            GUIUtility.systemCopyBuffer = text;
        }
    }
}
