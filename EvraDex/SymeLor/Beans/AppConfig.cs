/*
 * Holds the update server's base address and the path of the base environment update endpoint,
 * exposed as read-only static properties.
 */
namespace SymeLor.Beans
{
    class AppConfig
    {
        static readonly string upServerHOST = "https://update-api.example";
        static readonly string upServerAPIGetBaseEnvUpdate = "/voice_changer/get_base_env_update";
        

        public static string UpServerHOST => upServerHOST;

        public static string UpServerAPIGetBaseEnvUpdate => upServerAPIGetBaseEnvUpdate;
    }
}
