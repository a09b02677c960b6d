/*
 * Copies the icon files from the model and portal folders in the Lumin player settings into
 * Icon/Model and Icon/Portal under the staging area. Execute reads both folder paths into fields
 * first, because IsSetupComplete checks those fields, and the task does nothing if either path is
 * empty. Each top-level file goes through CopyFile, which skips .meta files, creates the
 * destination folder when it is missing and keeps any file already there.
 */
using System.IO;
using UnityEngine;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
    class GenerateIconTask : BasicTask
    {
        private string _StagingAreaIconModel;
        private string _StagingAreaIconPortal;

        private string _ModelFolderPath;
        private string _PortalFolderPath;

        private void CopyFile(string originalPath,string fileName,string stagingArea)
        {
            string extension = Path.GetExtension(originalPath);
            // The comparison is exact and case-sensitive, so a file ending in ".META" is still
            // copied.
            if(extension.Equals(".meta"))
            {
                return;
            }
            
            if (!Directory.Exists(stagingArea))
            {
                Debug.Log("Staging area did not exist creating it!");
                Directory.CreateDirectory(stagingArea);
            }

            string desFullPath = Path.Combine(stagingArea, fileName);
            // An existing destination file is left unchanged and only logged, so icons from an
            // earlier build stay in place.
            if (!File.Exists(desFullPath))
            {
                FileUtil.CopyFileOrDirectory(originalPath, desFullPath);
            }
            else
            {
                Debug.Log("File already exists" + desFullPath);
            }
        }

        public override void Execute(PostProcessorContext ctx)
        {
            //Getting Folder Path directly after building
			_ModelFolderPath = PlayerSettings.Lumin.iconModelFolderPath;
			_PortalFolderPath = PlayerSettings.Lumin.iconPortalFolderPath;

            if (!IsSetupComplete())
            {
                return; // Just skip this step if not setup.
            }

			EmitProgressUpdate("Copying icon resources", 0);

            _StagingAreaIconModel = Utils.PathHelper.Combine(
                Utils.PathHelper.ToSystemPath(ctx.StagingArea), 
                "Icon",
                "Model");

            _StagingAreaIconPortal = Utils.PathHelper.Combine(
                Utils.PathHelper.ToSystemPath(ctx.StagingArea),
                "Icon",
                "Portal");

            //Copy Model contents from source folder to staging area
            var modelFiles = Directory.GetFiles(_ModelFolderPath);
            // GetFiles returns only the files at the top of the folder, so files in subfolders are
            // not copied.
            foreach (var item in modelFiles)
            {
                string fileName = Path.GetFileName(item);
                CopyFile(item,fileName, _StagingAreaIconModel);
            }

            //Copy Portal contents from source folder to staging area
            var portalFiles = Directory.GetFiles(_PortalFolderPath);
            foreach (var item in portalFiles)
            {
                string fileName = Path.GetFileName(item);
                CopyFile(item, fileName, _StagingAreaIconPortal);
            }
        }

        /// <summary>
        /// This reads the fields that Execute sets, so it returns false until Execute has run.
        /// </summary>
        public bool IsSetupComplete()
        {
            //Check if User setup Path correctly
            return (!string.IsNullOrEmpty(_ModelFolderPath) && !string.IsNullOrEmpty(_PortalFolderPath));
        }
        
        public override string Name
        {
            get { return "Copy Icons"; }
        }
    }
}
