/*
 * Builds a temporary voices folder with one model in each state: missing, older version, matching,
 * and same version with changed content. It then checks the status ScanVoiceModelDir gives each
 * ModelBean. Every server entry claims version "2" and one file whose MD5 matches the text
 * "weights". So status depends only on the local folder, the version in its info.json and the file
 * content.
 */
using SymeLor.Beans;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace SymeLor.Tests
{
    public class ModelManagerTests : IDisposable
    {
        /// <summary>
        /// Lowercase hex MD5 of the UTF-8 bytes of "weights", the same form as the md5sum field.
        /// </summary>
        private static readonly string serverMd5 = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("weights"))).Replace("-", "").ToLower();

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder, and
        /// Dispose deletes it afterwards.
        /// </summary>
        private readonly string voicesDir = Path.Combine(Path.GetTempPath(), "SymeLorTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(voicesDir))
            {
                Directory.Delete(voicesDir, true);
            }
        }

        // The server lists version 2 with one file whose content is "weights"; a null localVersion
        // leaves the model's folder out.
        private ModelBean AddModel(ModelManager manager, string name, string localVersion, string localContent)
        {
            if (localVersion != null)
            {
                string modelDir = Path.Combine(voicesDir, name);
                Directory.CreateDirectory(modelDir);
                // The scan reads the local version from this info.json.
                File.WriteAllText(Path.Combine(modelDir, "info.json"), "{\"Version\":\"" + localVersion + "\"}");
                File.WriteAllText(Path.Combine(modelDir, "model.onnx"), localContent);
            }
            ModelBean model = new ModelBean()
            {
                Name = name,
                Version = "2",
                oss_files = new List<OSSFileBean>() { new OSSFileBean() { filename = "model.onnx", md5sum = serverMd5 } }
            };
            manager.VoiceModelList.Add(model);
            return model;
        }

        [Fact]
        public void ScanVoiceModelDirGivesEachModelItsStatus()
        {
            ModelManager manager = new ModelManager();
            ModelBean missing = AddModel(manager, "missing", null, null);
            ModelBean outdated = AddModel(manager, "outdated", "1", "weights");
            ModelBean fine = AddModel(manager, "fine", "2", "weights");
            ModelBean changed = AddModel(manager, "changed", "2", "broken");

            manager.ScanVoiceModelDir(voicesDir);

            Assert.Equal(ModelBean.STATUS_ENU_NOT_DOWNLOAD, missing.StatusENU);
            // A local version of 1 against the server's 2 means the model is downloaded but needs
            // an update.
            Assert.Equal(ModelBean.STATUS_ENU_DOWNLOAD_FINE_NEED_UPDATE, outdated.StatusENU);
            Assert.Equal(ModelBean.STATUS_ENU_DOWNLOAD_FINE_AND_NO_UPDATE, fine.StatusENU);
            // For a matching model, the scan records the local file's absolute path.
            Assert.Equal(Path.GetFullPath(Path.Combine(voicesDir, "fine", "model.onnx")), fine.oss_files[0].LocalFileName);
            // The version matches but the MD5 does not, so the model counts as not downloaded
            // rather than up to date.
            Assert.Equal(ModelBean.STATUS_ENU_NOT_DOWNLOAD, changed.StatusENU);
        }
    }
}
