/*
 * Holds a username and an application-data folder path as two plain strings, with no logic.
 */
using System.Configuration.Install;
using System.ServiceModel;
using System.ServiceProcess;
using BraroTor;
using vpnsvc;
using System.ServiceModel.Description;

namespace vpnsvc.Service
{
    public class UserData
    {
        string _username;
        string _appDataFolder;
        /// <summary>
        /// Both setters store any value unchecked, null or empty included.
        /// </summary>
        public string Username { get { return _username; } set { _username = value; } }
        public string AppDataFolder { get { return _appDataFolder; } set { _appDataFolder = value; } }
    }
}
