using System.Net;

namespace WpfApplication
{
    public class ServerNameEncode
    {
        // 서버 이름을 UTF-8 로 퍼센트 인코딩 (' ', '?', '=' 가 옵션 문자열을 깨지 않도록)
        public string UrlEncode(string ServerName)
        {
            // Spaces become '+', not "%20"; a null name gives null.
            return WebUtility.UrlEncode(ServerName);
        }
    }
}
