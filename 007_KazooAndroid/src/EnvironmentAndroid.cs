using System;
using System.IO;
using CyreTro.Xen;

namespace KazooAndroid
{
    /// <summary>
    /// The app's folders on Android: the app's own files folder (the personal folder) holds the
    /// user data under Peldevio/&lt;product&gt;.
    /// </summary>
    public class EnvironmentAndroid : IEnvironment
    {
        public EnvironmentAndroid(IAssemblyInfo aAssemblyInfo)
        {
            AppPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify);
            UserDataPath = Path.Combine(AppPath, "Peldevio", aAssemblyInfo.Product);
        }

        public string AppPath { get; }

        public string UserDataPath { get; }
    }
}
