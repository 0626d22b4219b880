// Stand-in for EasyStorage (not served on NuGet; it was built on XNA's Storage namespace, which MonoGame lacks):
// a small working replacement that saves and loads named files in containers under a folder on disk.
// The folder is <local application data>/EasyStorage, or the folder the EASYSTORAGE_ROOT environment variable names.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public enum Language { English }

    public delegate void FileAction(Stream stream);

    public static class EasyStorageSettings
    {
        public static void SetSupportedLanguages(params Language[] languages)
        {
        }
    }

    public class SaveDevicePromptEventArgs : EventArgs
    {
        public bool ShowDeviceSelector { get; set; }
    }

    /// <summary>A save device shared by all players. PromptForDevice makes it ready at its next update and raises DeviceSelected.</summary>
    public class SharedSaveDevice : IGameComponent, IUpdateable
    {
        bool prompted;
        public bool IsReady { get; private set; }
        public string RootFolder { get; private set; }

        public event EventHandler DeviceSelected;
        public event EventHandler<SaveDevicePromptEventArgs> DeviceReselectPromptClosed;
        public event EventHandler<EventArgs> EnabledChanged;
        public event EventHandler<EventArgs> UpdateOrderChanged;

        public bool Enabled { get { return true; } }
        public int UpdateOrder { get { return 0; } }

        public SharedSaveDevice()
        {
            RootFolder = Environment.GetEnvironmentVariable("EASYSTORAGE_ROOT") ??
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "EasyStorage");
        }

        public void Initialize()
        {
        }

        public void PromptForDevice()
        {
            prompted = true;
        }

        public void Update(GameTime gameTime)
        {
            if (prompted && !IsReady)
            {
                Directory.CreateDirectory(RootFolder);
                IsReady = true;
                if (DeviceSelected != null)
                    DeviceSelected(this, EventArgs.Empty);
            }
        }

        string GetPath(string containerName, string fileName)
        {
            return Path.Combine(RootFolder, containerName, fileName);
        }

        public void Save(string containerName, string fileName, FileAction saveAction)
        {
            Directory.CreateDirectory(Path.Combine(RootFolder, containerName));
            using (FileStream stream = File.Create(GetPath(containerName, fileName)))
                saveAction(stream);
        }

        public void Load(string containerName, string fileName, FileAction loadAction)
        {
            using (FileStream stream = File.OpenRead(GetPath(containerName, fileName)))
                loadAction(stream);
        }

        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(GetPath(containerName, fileName));
        }
    }
}
