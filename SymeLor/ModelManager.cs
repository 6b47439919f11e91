/*
 * Works out the local status of the hubert model and of each voice model by comparing files on
 * disk with model descriptions fetched from the server. ScanAllModel first has UpServerAPI fetch
 * the hubert description into HubertModel and, if that succeeds, scans its folder. It then fetches
 * the voice model list into VoiceModelList and scans one subfolder per model. Both scans use
 * checkFileListRight to fill in each listed file's local path, existence flag and MD5, and then
 * set a status from the info.json version and that file check.
 */
using SymeLor.Beans;
using SymeLor.Windows;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace SymeLor
{
    public class ModelManager
    {
        /// <summary>
        /// Replaced as a whole by the server fetch; ScanHubertModelDir writes its status, its
        /// file-check result and the per-file local fields into this object.
        /// </summary>
        private ModelBean hubertModel;

        private List<ModelBean> voiceModelList = new List<ModelBean>();

        private float modelPitchShift = 0;
        /// <summary>
        /// Set true by ScanHubertModelDir on a version mismatch or a full file match; nothing in
        /// this class sets it back to false.
        /// </summary>
        private bool huberModelReady = false;

        public ModelBean HubertModel { get => hubertModel; set => hubertModel = value; }
        public List<ModelBean> VoiceModelList { get => voiceModelList; set => voiceModelList = value; }
        public bool HuberModelReady { get => huberModelReady; set => huberModelReady = value; }
        public float ModelPitchShift { get => modelPitchShift; set => modelPitchShift = value; }

        public void ScanAllModel(Window window,Action callback)
        {
            // Both API calls block until the response arrives and run their callback before
            // returning, so the hubert scan finishes before the voice fetch starts. Each callback
            // runs only on a success status code.
            App.upServerAPI.UpdateHubertModelAPI(window,()=>
            {
                //扫描和校验hubert模型
                if (Directory.Exists(AppConfig.HubertModelDir))
                {
                    ScanHubertModelDir(AppConfig.HubertModelDir);
                }
                else
                {
                    //不存在
                    Directory.CreateDirectory(AppConfig.HubertModelDir);
                }
            });

            App.upServerAPI.UpdateVoiceModelAPI(window,()=>
            {
                //扫描和校验序列模型
                if (Directory.Exists(AppConfig.VoiceModelDir))
                {
                    ScanVoiceModelDir(AppConfig.VoiceModelDir);
                }
                else
                {
                    //不存在
                    Directory.CreateDirectory(AppConfig.VoiceModelDir);
                }
                // Runs only on the voice fetch's success path, after the voice scan; whether the
                // hubert scan ran does not affect it.
                callback.Invoke();
            });
           
        }

        /// <summary>
        /// 校验目录下的文件
        /// </summary>
        /// <param name="baseDir"></param>
        /// <param name="oSSFiles"></param>
        /// <returns></returns>
        private bool checkFileListRight(string baseDir,List<OSSFileBean> oSSFiles)
        {
            // Starts true, so an empty file list counts as correct. The loop does not stop at the
            // first bad file, so every entry gets its local path, existence flag and checksum
            // filled in.
            bool allFileRight = true;
            foreach (OSSFileBean ossFile in oSSFiles)
            {
                //获取本地文件路径
                string localModelFile = Path.GetFullPath(Path.Combine(baseDir, ossFile.filename));
                ossFile.LocalFileName = localModelFile;
                ossFile.IsLocalFileExist = File.Exists(localModelFile);
                //判断md5是否相同
                if (ossFile.IsLocalFileExist)
                {
                    //判断md5是否匹配
                    ossFile.LocalMD5Sum = Utils.GetFileMD5(localModelFile);
                    // LocalMD5Sum is assigned first, so IsLocalFileMD5Match sees the checksum just
                    // computed.
                    if (!ossFile.IsLocalFileMD5Match)
                    {
                        allFileRight = false;
                    }
                }
                else
                {
                    allFileRight = false;
                }
            };
            return allFileRight;
        }

        public void ScanHubertModelDir(string folderPath)
        {
            //校验是否存在 version
             string infoJsonPath = Path.Combine(folderPath, "info.json");
             // Without info.json the folder counts as not downloaded and the file list is not
             // checked, so the per-file local fields stay unset.
             if (!File.Exists(infoJsonPath))
            {
                hubertModel.StatusENU = ModelBean.STATUS_ENU_NOT_DOWNLOAD;
                return;
            }
             string content = File.ReadAllText(infoJsonPath);
             // Only the Version of this local description is used, compared below with the
             // server's version.
             ModelBean jsonModel= JsonConvert.DeserializeObject<ModelBean>(content);
            //校验文件列表
            hubertModel.IsAllFileRight = checkFileListRight(folderPath,hubertModel.oss_files);
             //校验版本号
             if(jsonModel.Version!= hubertModel.Version)
            {
                // On a version mismatch the model is still flagged ready, so the older local files
                // stay in use. The file list was checked above, so each file's local path is set.
                hubertModel.StatusENU = ModelBean.STATUS_ENU_DOWNLOAD_FINE_NEED_UPDATE;
                App.modelManager.HuberModelReady = true;
                return;
            }

            // With the same version, the model is ready only when every listed file exists with a
            // matching checksum.
            if (hubertModel.IsAllFileRight)
            {
                hubertModel.StatusENU = ModelBean.STATUS_ENU_DOWNLOAD_FINE_AND_NO_UPDATE;
                App.modelManager.HuberModelReady = true;
                return;
            }
           
            // Same version but a missing or changed file; HuberModelReady keeps its previous
            // value.
            hubertModel.StatusENU = ModelBean.STATUS_ENU_NOT_DOWNLOAD;
            
        }

        
        public void ScanVoiceModelDir(string folderPath)
        {
            foreach (var voiceModel in VoiceModelList)
            {
                // Each model has its own subfolder named after its Name, holding its info.json and
                // files.
                string voiceModelDir = Path.Combine(folderPath, voiceModel.Name);
                //未下载
                string modelInfoJsonPath = Path.Combine(voiceModelDir, "info.json");
                // A missing folder or a missing info.json marks the model not downloaded without
                // checking any files.
                if (!Directory.Exists(voiceModelDir) ||
                    !File.Exists(modelInfoJsonPath)
                    )
                {
                    voiceModel.StatusENU = ModelBean.STATUS_ENU_NOT_DOWNLOAD;
                }
                else
                {
                    //情况1 下载完整 信息相同 无更新
                    //情况2 下载完整 信息不同 更新
                    //情况3 下载不完整 信息不同 更新
                    //情况4 下载不完整 信息相同 重新下载
                    //读取本地文件
                    string content = File.ReadAllText(modelInfoJsonPath);
                    ModelBean jsonModel = JsonConvert.DeserializeObject<ModelBean>(content);
                    // Runs before the version test, so the files get their local fields even when
                    // an update is needed.
                    voiceModel.IsAllFileRight = checkFileListRight(voiceModelDir, voiceModel.oss_files);

                    //校验版本号，需要更新
                    if (jsonModel.Version != voiceModel.Version)
                    {
                        // A version mismatch wins over the file check, so complete and incomplete
                        // downloads alike get STATUS_ENU_DOWNLOAD_FINE_NEED_UPDATE.
                        voiceModel.StatusENU = ModelBean.STATUS_ENU_DOWNLOAD_FINE_NEED_UPDATE;
                        continue;
                    }

                    //判断列表中的文件是否存在
                    if (voiceModel.IsAllFileRight)
                    {
                        voiceModel.StatusENU = ModelBean.STATUS_ENU_DOWNLOAD_FINE_AND_NO_UPDATE;
                        continue;
                    }
                    else
                    {
                        // With a matching version, any missing file or checksum mismatch means the
                        // model must be downloaded again.
                        voiceModel.StatusENU = ModelBean.STATUS_ENU_NOT_DOWNLOAD;
                    }
                }
            }
        }
    }
}
