/*
 * Holds the fixed locations the app uses: three file-system paths built from the application base
 * directory, plus the request paths of a local inference server and of an upstream server. All
 * values are static readonly strings set once when the type is first used and exposed through
 * read-only static properties, so nothing can change them at run time. Hosts carry no trailing
 * slash and every endpoint path begins with one, so concatenating a host with a path yields a
 * single separator.
 */
using System;
using System.CodeDom;

namespace SymeLor.Beans
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal to its assembly.
    /// </summary>
    class AppConfig
    {
        /// <summary>
        /// 服务器exe文件路径
        /// </summary>
        private static readonly string serverExePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\dep\localInfer\GalvaLiaLocalInfer.exe");


        /// <summary>
        /// HuBert模型文件夹路径
        /// </summary>
        private static readonly string hubertModelDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\model\hubert");


        /// <summary>
        /// 声色模型文件夹路径
        /// </summary>
        private static readonly string voiceModelDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\model\voices");


        /// <summary>
        /// 本地推理服务器HOST
        /// </summary>
        private static readonly string localServerHOST = "http://127.0.0.1";

        /// <summary>
        /// 本地推理服务器初始化配置api
        /// </summary>
        private static readonly string localServerAPIInit_config = "/init_config";

        /// <summary>
        /// 本地推理服务器HuBert模型路径api
        /// </summary>
        private static readonly string localServerAPILoad_hubert = "/load_hubert";

        /// <summary>
        /// 本地推理服务器声色模型路径api
        /// </summary>
        private static readonly string localServerAPILoad_model_a = "/load_model_a";

        /// <summary>
        /// 本地推理服务器执行推理api
        /// </summary>
        private static readonly string localServerAPIInfer = "/voiceChangeModel";

        /// <summary>
        /// 本地推理服务器关闭
        /// </summary>
        private static readonly string localServerAPIStop = "/stop";


        /// <summary>
        /// 上游服务器HOST
        /// </summary>
        private static readonly string upServerHOST = "https://api.voicechanger.example";




        /// <summary>
        /// 上游服务器获取所有广告
        /// </summary>
        private static readonly string upServerAPIGetAllAdvertises = "/voice_changer/get_all_advertise";

        /// <summary>
        /// 上游服务器获取所有声色模型信息api
        /// </summary>
        private static readonly string upServerAPIGetAllVoiceModels = "/voice_changer/get_voice_models";

        /// <summary>
        /// 上游服务器获取HubertModel
        /// </summary>
        private static readonly string upServerAPIGetHubertModel = "/voice_changer/get_hubert_model";

        /// <summary>
        /// 上游服务器登陆api
        /// </summary>
        private static readonly string upServerAPISMSCodeLogin = "/voice_changer/sms_code_login";

        /// <summary>
        /// 上游服务器获取验证码api
        /// </summary>
        private static readonly string upServerAPIGetSMSCode = "/voice_changer/get_sms_code";

        /// <summary>
        /// 上游服务器验证API Key api
        /// </summary>
        private static readonly string upServerAPIValidAPIKey = "/voice_changer/valid_api_key/";

        /// <summary>
        /// 上游服务器登出 api
        /// </summary>
        private static readonly string upServerAPILogout = "/voice_changer/logout";




        public static string ServerExePath { get => serverExePath; }
        public static string LocalServerHOST { get => localServerHOST; }
        public static string LocalServerAPIInit_config { get => localServerAPIInit_config; }
        public static string LocalServerAPILoad_hubert { get => localServerAPILoad_hubert; }
        public static string LocalServerAPILoad_model_a { get => localServerAPILoad_model_a; }
        public static string LocalServerAPIStop { get => localServerAPIStop; }
        public static string HubertModelDir { get => hubertModelDir; }
        public static string VoiceModelDir { get => voiceModelDir; }
        public static string LocalServerAPIInfer { get => localServerAPIInfer; }
        public static string UpServerHOST { get => upServerHOST; }
        public static string UpServerAPIGetAllAdvertises { get => upServerAPIGetAllAdvertises; }
        public static string UpServerAPIGetAllVoiceModels { get => upServerAPIGetAllVoiceModels; }
        public static string UpServerAPIGetHubertModel { get => upServerAPIGetHubertModel; }
        public static string UpServerAPISMSCodeLogin { get => upServerAPISMSCodeLogin; }
        public static string UpServerAPIGetSMSCode { get => upServerAPIGetSMSCode; }
        public static string UpServerAPIValidAPIKey { get => upServerAPIValidAPIKey; }
        public static string UpServerAPILogout { get => upServerAPILogout; }
    }
}
