using System;

namespace Blackjack.Net.Launch
{
    /// <summary>
    /// Куда подключаться, считал браузер с адресной строки. Адрес у игры на хосте свой
    /// и у сервера свой: со 127.0.0.1 страница ходила бы в петлю собственного компьютера.
    /// Чистая обертка над адресом: без адреса возвращает false.
    /// </summary>
    public static class PageAddress
    {
        public static bool TryRead(string pageUrl, out string host, out bool secure)
        {
            host = null;
            secure = false;

            if (string.IsNullOrWhiteSpace(pageUrl))
                return false;

            if (!Uri.TryCreate(pageUrl, UriKind.Absolute, out var uri))
                return false;

            // Absolute URIs such as file paths can have an empty host; the page then gives no
            // server to aim at.
            if (string.IsNullOrEmpty(uri.Host))
                return false;

            host = uri.Host;
            // Only https maps to secure; http and any other scheme give an unsecured socket.
            secure = uri.Scheme == Uri.UriSchemeHttps;
            return true;
        }
    }
}
