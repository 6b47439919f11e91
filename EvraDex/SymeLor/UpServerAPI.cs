/*
 * Fetches the base-environment list from the update server with a blocking GET, stores it in
 * App.baseEnvAPIBeans and then runs the caller's action; any failure instead shows an error box
 * and shuts the application down.
 */
using SymeLor.Beans;
using EvraDex;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Forms;
using System.Windows;

namespace SymeLor
{
    public class UpServerAPI
    {
        HttpClient httpClient = new HttpClient();

        public UpServerAPI()
        {
            // The five-second limit covers every request sent through this client, so a slow
            // server ends up in the catch below.
            httpClient.Timeout = TimeSpan.FromSeconds(5);
        }

        public void UpdateBaseEnvAPI(Window window, Action action)
        {
            bool isConnectSuccess = false;
            try
            {
                string url = AppConfig.UpServerHOST + AppConfig.UpServerAPIGetBaseEnvUpdate;
                HttpResponseMessage response = httpClient.GetAsync(url).GetAwaiter().GetResult();
                // An error status or an unreadable body goes to the catch below, so action runs
                // only with a freshly parsed list.
                response.EnsureSuccessStatusCode();
                App.baseEnvAPIBeans = JsonConvert.DeserializeObject<List<BaseEnvAPIBean>>(response.Content.ReadAsStringAsync().Result);
                // This is always true when reached, since EnsureSuccessStatusCode has already
                // passed.
                isConnectSuccess = response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("获取更新失败!", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                window.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
            }
            // After a failure the method still returns normally, but action is skipped.
            if (isConnectSuccess)
            {
                action();
            }
        }
    }
}
