namespace alraBex.Helpers
{
    public class Constants
    {
        public static string BaseApiAddress => "https://dev.devicecloud.example";

        public static string BaseWebsocketAddress => "wss://dev.devicecloud.example";

        public static string RegisterAddress => BaseApiAddress + "/Account/RegisterApi";
    }
}
