/*
 * Wraps the calls to the application's server: the advertisement list, the hubert and voice model
 * descriptions, the SMS code request, phone login, API key check and logout. Each method blocks
 * the calling thread until the HTTP result arrives and stores any parsed body in static App
 * fields. It runs its callback only when no exception was thrown and the status showed success.
 * Model requests send the stored API key in an X-Api-Key header, and the other POSTs send a small
 * JSON object built from a string dictionary. Each method catches its own exceptions, which lead
 * to an error box, an application shutdown or nothing, depending on the call.
 */
using SymeLor.Beans;
using SymeLor.Windows;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Windows;
using Application = System.Windows.Application;

namespace SymeLor
{
    //https://learn.microsoft.com/zh-cn/dotnet/api/system.net.httpstatuscode?view=net-6.0
    //1xx : 信息响应:请求已接收，继续处理
    //2xx ：请求已成功被服务器接收、理解、并接受。
    //3xx ：为了完成请求，客户端需进一步细化请求
    //4xx ：可能是客户端请求的语法错误，导致服务器无法处理此请求
    //5xx ：服务器在处理请求的过程中发生了错误。

    //429 Too Many Requests 由于请求次数过多，请求被拒绝
    public class UpServerAPI
    {
        public static readonly string ENU_ADV_SHOW_PLACE_LOGIN_WINDOW = "LOGIN_WINDOW";
        public static readonly string ENU_ADV_SHOW_PLACE_MAIN_WINDOW_LEFT_TEXT = "MAIN_WINDOW_LEFT_TEXT";
        public static readonly string ENU_ADV_SHOW_PLACE_MAIN_WINDOW_TOP_IMAGE = "MAIN_WINDOW_TOP_IMAGE";


        /// <summary>
        /// One client is shared by every call on this instance. Its Timeout has to be set before
        /// the first request, which is why the constructor sets it.
        /// </summary>
        HttpClient httpClient = new HttpClient();

        public UpServerAPI()
        {
            // A request that takes longer than 5 seconds throws, and each method's catch block
            // handles that like any other failure.
            httpClient.Timeout = TimeSpan.FromSeconds(5);
        }

        public void UpdateAdvertiseAPI(Action action)
        {
            bool isSuccess = false;
            try
            {
                string url = AppConfig.UpServerHOST + AppConfig.UpServerAPIGetAllAdvertises;
                // GetAwaiter().GetResult() blocks until the response arrives and rethrows the
                // original exception rather than an AggregateException.
                HttpResponseMessage response = httpClient.GetAsync(url).GetAwaiter().GetResult();
                isSuccess = response.IsSuccessStatusCode;
                // The map is replaced with whatever the body parses to, even when the status is
                // not a success. A parse or network failure leaves the previous map in place and
                // shows no message.
                App.AdvertiseMap = JsonConvert.DeserializeObject<Dictionary<string, List<AdvertiseBean>>>(response.Content.ReadAsStringAsync().Result);

            }
            catch (Exception)
            {
            }
            if (isSuccess)
            {
                action.Invoke();
            }
        }


        public void UpdateHubertModelAPI(Window window, Action action)
        {
           bool isSuccess = false;
            try
            {
                string url = AppConfig.UpServerHOST + AppConfig.UpServerAPIGetHubertModel;

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                // The key is read from App.userKeepLogin at the moment of the call.
                request.Headers.Add("X-Api-Key", App.userKeepLogin.XAPIKey);
                HttpResponseMessage response = httpClient.SendAsync(request).GetAwaiter().GetResult();

                isSuccess = response.IsSuccessStatusCode;
                ModelBean modelBean = JsonConvert.DeserializeObject<ModelBean>(response.Content.ReadAsStringAsync().Result);
                // HubertModel is replaced before the callback runs, so the folder scan it triggers
                // reads this new object.
                App.modelManager.HubertModel =modelBean;

            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("获取云端声音模型1失败!", "错误",
                                       System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                // Any exception, including a timeout, shows the message and then shuts the
                // application down on the window's dispatcher thread. A non-success status shows
                // nothing and only skips the callback.
                window.Dispatcher.Invoke(()=> { 
                
                    Application.Current.Shutdown();
                });
              
            }

            if (isSuccess)
            {
                action.Invoke();
            }
        }

        public void UpdateVoiceModelAPI(Window window,Action action)
        {
            bool isSuccess = false;
            try
            {
                string url = AppConfig.UpServerHOST + AppConfig.UpServerAPIGetAllVoiceModels;

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("X-Api-Key", App.userKeepLogin.XAPIKey);
                HttpResponseMessage response = httpClient.SendAsync(request).GetAwaiter().GetResult();

                isSuccess = response.IsSuccessStatusCode;
                List<ModelBean> modelBeans = JsonConvert.DeserializeObject<List<ModelBean>>(response.Content.ReadAsStringAsync().Result);
                // The list is replaced as a whole, and its new objects carry no scan results until
                // ScanVoiceModelDir runs.
                App.modelManager.VoiceModelList = modelBeans;

            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("获取云端声音模型2失败!", "错误",
                                       System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                window.Dispatcher.Invoke(() => {

                    Application.Current.Shutdown();
                });

            }


            if (isSuccess)
            {
                action.Invoke();
            }
        }

        public void GetSMSCodeAPI(string phone, LoginWindow window, Action action)
        {
            bool isSuccess = false;
            try
            {
                string url = AppConfig.UpServerHOST + AppConfig.UpServerAPIGetSMSCode;
                Dictionary<string, string> queryString = new Dictionary<string, string>();
                queryString.Add("phone", phone);

                // 使用JsonConvert类序列化Dictionary为JSON格式的字符串
                string jsonString = JsonConvert.SerializeObject(queryString);
                // Sends {"phone": phone} as JSON; only the status code is used, and the body is
                // never read.
                HttpResponseMessage response = httpClient.PostAsync(url, new StringContent(jsonString, Encoding.UTF8, "application/json")).GetAwaiter().GetResult();

                isSuccess = response.IsSuccessStatusCode;

            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("获取验证码失败!", "错误",
                                       System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
               
            }
            // The button is re-enabled on the UI thread whatever the outcome, before the callback
            // runs.
            window.Dispatcher.Invoke(() =>
            {
                window.获取验证码按钮.IsEnabled = true;
            });

            if (isSuccess)
            {
                action.Invoke();
                
            }
        }
        public void LoginWithPhoneAndSMSCodeAPI(string phone, string SMSCode, LoginWindow window, Action action)
        {
            bool isSuccess = false;
            try
            {
                string url = AppConfig.UpServerHOST + AppConfig.UpServerAPISMSCodeLogin;
                Dictionary<string, string> queryString = new Dictionary<string, string>();
                queryString.Add("phone", phone);
                queryString.Add("code", SMSCode);

                // 使用JsonConvert类序列化Dictionary为JSON格式的字符串
                string jsonString = JsonConvert.SerializeObject(queryString);
                HttpResponseMessage response = httpClient.PostAsync(url, new StringContent(jsonString, Encoding.UTF8, "application/json")).GetAwaiter().GetResult();

                isSuccess = response.IsSuccessStatusCode;

                isSuccess = response.IsSuccessStatusCode;
                // The body is parsed even when the status is not a success. Its user_info goes to
                // App.userInfo and the whole object to App.loginAndRotationAPIBean.
                LoginAndRotationAPIBean tempLoginAndRotationAPIBean= JsonConvert.DeserializeObject<LoginAndRotationAPIBean>(response.Content.ReadAsStringAsync().Result);
                App.userInfo = tempLoginAndRotationAPIBean.user_info;
                App.loginAndRotationAPIBean = tempLoginAndRotationAPIBean;

                

            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("登录失败!", "错误",
                                       System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

            }
            // The login button and the loading state are reset on success and on failure alike.
            window.Dispatcher.Invoke(() =>
            {
                window.登录按钮.IsEnabled = true;
                window.StopLoading();
            });

            if (isSuccess)
            {
                action.Invoke();
            }
        }   

        public void ValidAPIKeyAPI(string apiKey, Action successAction,Action failedAction)
        {
            bool isSuccess = false;
            try
            {
                string url = AppConfig.UpServerHOST + AppConfig.UpServerAPIValidAPIKey;
                Dictionary<string, string> queryString = new Dictionary<string, string>();
                queryString.Add("api_key", apiKey);

                // 使用JsonConvert类序列化Dictionary为JSON格式的字符串
                string jsonString = JsonConvert.SerializeObject(queryString);
                HttpResponseMessage response = httpClient.PostAsync(url, new StringContent(jsonString, Encoding.UTF8, "application/json")).GetAwaiter().GetResult();

                isSuccess = response.IsSuccessStatusCode;

                isSuccess = response.IsSuccessStatusCode;
                LoginAndRotationAPIBean tempLoginAndRotationAPIBean = JsonConvert.DeserializeObject<LoginAndRotationAPIBean>(response.Content.ReadAsStringAsync().Result);
                App.userInfo = tempLoginAndRotationAPIBean.user_info;
                App.loginAndRotationAPIBean = tempLoginAndRotationAPIBean;


            }
            catch (Exception e)
            {

            }
            // Exactly one of the two callbacks runs. Errors show no message, so failedAction is
            // the only sign of a failure.
            if (isSuccess)
            {
                successAction.Invoke();
            }
            else
            {
                failedAction.Invoke();
            }
        }

        public void LogoutAPIKey(string apiKey, AppMainWindow window, Action action)
        {
            bool isSuccess = false;
            try
            {
                string url = AppConfig.UpServerHOST + AppConfig.UpServerAPILogout;
                Dictionary<string, string> queryString = new Dictionary<string, string>();
                queryString.Add("api_key", apiKey);

                // 使用JsonConvert类序列化Dictionary为JSON格式的字符串
                string jsonString = JsonConvert.SerializeObject(queryString);
                HttpResponseMessage response = httpClient.PostAsync(url, new StringContent(jsonString, Encoding.UTF8, "application/json")).GetAwaiter().GetResult();

                isSuccess = response.IsSuccessStatusCode;
               

            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("注销失败!", "错误",
                                      System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

            }
            // StopLoading is called whatever the outcome, before the callback.
            window.StopLoading();
            if (isSuccess)
            {
                action.Invoke();
            }
        }
    }



}
