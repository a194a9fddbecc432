/*
 * Holds the messages API endpoint address as a shared, reassignable static string.
 */
namespace LorraZo
{
    public static class Constants
    {
        public static string ApiIoEndPoint = "https://api.io.italia.it/api/v1/messages";
    }
}
