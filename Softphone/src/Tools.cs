/*
 * Provides the shared helper object for a WPF softphone. It reads and writes per-user settings in
 * the current-user registry and in local SQLite files, and caches style and language values in
 * memory. It keeps bookmark and supervision lists in a remote per-user storage document, formats
 * phone numbers with libphonenumber, and follows audio device changes. Methods here reach the
 * shared instance through the lazily created Inst singleton. Every remote list operation follows
 * the same path: fetch the user, pull a JSON string out of its uiStorage, deserialize it into a
 * list, change the list, drop duplicates and patch it back. ExportRegistry and ExportBookmark move
 * settings and bookmarks left by an earlier installation into the current locations.
 */
using CoreAudio;
using Microsoft.Win32;
using jalnorel;
using jalnorel.WebServices;
using Newtonsoft.Json;
using PhoneNumbers;
using static Softphone.Sources.Calls.ManagePanel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Brushes = System.Windows.Media.Brushes;
using DeviceId;

namespace softphone
{
    internal sealed class Tools
    {
        /// <summary>
        /// Cache of numeric values read from the database, keyed by the table prefix plus the row
        /// name (for example "interface_" + name for the style table). A key moves here from the
        /// string cache the first time it is read as a number.
        /// </summary>
        private Dictionary<String, double> _dataDoubleDictionnary = new Dictionary<string, double>();
        /// <summary>
        /// Cache of string values, keyed the same way. The numeric and margin getters remove a key
        /// from here once they hold it in typed form, and SaveData falls back to this cache when no
        /// number is cached for a key.
        /// </summary>
        private Dictionary<String, String> _dataStringDictionnary = new Dictionary<string, string>();
        /// <summary>
        /// Margin cache filled by GetThicknessDB and keyed "style_" + name. Entries are never
        /// refreshed, so later database changes to the same row are not seen.
        /// </summary>
        private Dictionary<String, Thickness> _dataMarginDictionary = new Dictionary<string, Thickness>();
        /// <summary>
        /// Keys that SaveData writes back to the user_param table. SaveData strips the first 11
        /// characters of each key to get the row name, which is the length of the "user_param_"
        /// prefix.
        /// </summary>
        private List<String> _saveDbList = new List<string>();
        /// <summary>
        /// Bookmarks that IsBookmark checks against. The whole list is replaced through
        /// ContactBookmarksList; no method here fills it from the server.
        /// </summary>
        private List<ContactBookmark> _contactBookmarksList = new List<ContactBookmark>();

        /// <summary>
        /// One shared libphonenumber utility used by every number-formatting method.
        /// </summary>
        private PhoneNumberUtil _phoneNumberUtil = PhoneNumberUtil.GetInstance();
        /// <summary>
        /// Audio endpoint enumerator shared with the notification client created in the
        /// constructor. Both device event handlers use it to resolve a device id to its friendly
        /// name.
        /// </summary>
        MMDeviceEnumerator deviceEnumerator = new MMDeviceEnumerator(Guid.NewGuid());
        public enum table { bookmark, image, style, language, user_param };
        public enum op    { add  , sub  , mult , div};
        public enum style { add_contact_popup_textbox_font_size, add_contact_popup_button_height, add_contact_popup_button_width, add_contact_popup_button_font_size, add_contact_popup_font_size };
        public enum languageCode { cancel, text_add_call, edit_buttons_name, edit_buttons_number };
        /// <summary>
        /// Static so that static methods and the Inst getter can log before any instance exists.
        /// </summary>
        private static readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(Tools)));
        /// <summary>
        /// Lazily created singleton, guarded by padlock inside Inst.
        /// </summary>
        private static Tools instance = null;
        private static readonly object padlock = new object();
        private jalnorel.WindowsApi.PhoneInfo _lineInfo;
        private jalnorel.WindowsApi _windowsApi;
        private MessagePopUp _popupMessage;
        private System.Data.SQLite.SQLiteConnection _db;
        private System.Data.SQLite.SQLiteConnection _bookmarks;
        private System.Data.SQLite.SQLiteConnection _oldBookmarks;
        /// <summary>
        /// Avatar palette. GetAvatarcolor picks an entry by the sum of the character codes of a
        /// text modulo the list count, so adding or reordering colors changes the color every
        /// existing name gets.
        /// </summary>
        private static ArrayList _colorList  = new ArrayList { "#76CFA6", "#50E2C2", "#F4C371" };
        /// <summary>
        /// Line-id prefixes that FormatButtonLineId returns unchanged.
        /// </summary>
        private static List<String> _supervisionList = new List<string> { "0I", "0M" };
        /// <summary>
        /// Prefix that FormatButtonLineId replaces with "0W".
        /// </summary>
        private static List<String> _ringList = new List<string> { "1;0;0;" };
        /// <summary>
        /// Further prefixes replaced with "0W". They are tested in list order and the first match
        /// wins; none of them is a prefix of another, so the order does not change the result.
        /// </summary>
        private static List<String> _parkList = new List<string> { "1;1;0;", "1;1;1;", "0;0;1;" };
        private CoreAudio.MMNotificationClient notificationClient = null;
        private static String _companyName = "Bridevio";
        private static String _appName = _companyName + " Softphone";
        private static String _oldappName = _companyName + " CTI";
  
        public List<SupervisionData> _supervisionDataList = new List<SupervisionData>();
        private UserEntity _user;

        /// <summary>
        /// Runs when the type is first used, before any instance is built, and creates the subkey
        /// in the 64-bit view if it is missing. The static Registry.GetValue calls on RegistryPath
        /// therefore find an existing key. DeleteRegistry and ExportRegistry test values through
        /// this opened key, while the setters and getters use the full path string.
        /// </summary>
        public static Microsoft.Win32.RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).CreateSubKey(@"Software\Bridevio\Softphone", true);
        public bool showGridLines = false;

        /// <summary>
        /// Named copies of the prefixes also held in _supervisionList, _ringList and _parkList.
        /// </summary>
        const string s_user = "0I";
        const string s_group = "0M";
        const string r_interception = "1;0;0;";
        const string p_intertrans = "1;1;1;";
        const string p_interception = "1;1;0;";
        const string p_transfert = "0;0;1;";
        

        public Tools()
        {
            // Both connections stay open for the life of the object and are not closed here. The
            // paths are relative to the application base directory, so the files must ship next to
            // the executable.
            _db = new System.Data.SQLite.SQLiteConnection("Data Source=" + AppDomain.CurrentDomain.BaseDirectory + "/sqlite/db.sqlite3;Version=3", true);
            _db.Open();

            _bookmarks = new System.Data.SQLite.SQLiteConnection("Data Source=" + AppDomain.CurrentDomain.BaseDirectory + "/bookmarks/bookmarks.sqlite3;Version=3", true);
            _bookmarks.Open();
            
            // An earlier installation folder is looked for first under the Program Files folder
            // this process sees, then under the fixed path. Only when one of them exists is its
            // bookmark database opened; otherwise _oldBookmarks stays null, which ExportBookmark
            // checks before reading.
            string sPathProg = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Pelleza Softphone");
            string sPathProg2 = System.IO.Path.Combine(@"C:\Program Files", "Pelleza Softphone");

            Message.Debug("Le dossier Pelleza : " + sPathProg);
      
            if (Directory.Exists(sPathProg))
            {
                Message.Debug("Le dossier Pelleza se trouve à l'emplacement : " + sPathProg);
                _oldBookmarks = new System.Data.SQLite.SQLiteConnection("Data Source=" + sPathProg + "/bookmarks/bookmarks.sqlite3;Version=3", true);
                _oldBookmarks.Open();
            }
            else if (Directory.Exists(sPathProg2))
            {
                Message.Debug("Le dossier Pelleza se trouve à l'emplacement : " + sPathProg2);
                _oldBookmarks = new System.Data.SQLite.SQLiteConnection("Data Source=" + sPathProg2 + "/bookmarks/bookmarks.sqlite3;Version=3", true);
                _oldBookmarks.Open();
            }
            else
            {
                Message.Debug("Le dossier Pelleza n'a pas été trouvé.");
            }
        
            // Subscribing in the constructor means device events start arriving as soon as the
            // singleton is built. Both handlers marshal their UI work to the dispatcher thread.
            notificationClient = new MMNotificationClient(deviceEnumerator);
            notificationClient.DefaultDeviceChanged += NotificationClient_DefaultDeviceChanged;
            notificationClient.DeviceStateChanged += NotificationClient_DeviceStateChanged;
        }

        /// <summary>
        /// PrintCallInfo
        /// </summary>
        /// <param name="title_list"></param>
        /// <param name="calls_Info"></param>
        public void PrintCallInfo(String title_list, List<WindowsApi.CallInfo> calls_Info)
        {
            // Only the title is checked for null. Each call id is logged with a running index
            // starting at 0, and an empty list produces a single placeholder line.
            if (title_list == null)
            {
                throw new System.ArgumentNullException(nameof(title_list));
            }
            int i = 0;
            if (calls_Info.Count == 0)
            {
                Message.Debug(String.Format("\t-- "));
            }

            foreach (WindowsApi.CallInfo callInfo in calls_Info)
            {
                Message.Debug("\t[" + i++ + "] ->  callId [" + callInfo.callId + "]");
            }
        }

        /// <summary>
        /// SetRegistry
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetRegistry(String key, bool value)
        {
            // The bool is stored as the string "True" or "False". GetBoolRegistry handles these in
            // its default branch through Convert.ToBoolean.
            Registry.SetValue(RegistryPath, key, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// DeleteRegistry
        /// </summary>
        /// <param name="key"></param>
        public void DeleteRegistry(String key)
        {
            try
            {
                // Deleting only an existing value avoids the exception DeleteValue raises for a
                // missing name. Any other registry error is logged and not rethrown.
                if (registryKey != null && registryKey.GetValue(key) != null)
                {
                    registryKey.DeleteValue(key);
                }
            }
            catch (Exception e)
            {
                Message.Error("(Tools::DeleteRegistry)", e);
            }
        }

        /// <summary>
        /// SetRegistry [float]
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetRegistry(String key, double value)
        {
            // Stored as an invariant-culture string such as "1.5". GetDoubleRegistry parses it
            // back with the same culture, so the value reads back correctly even after the user's
            // locale changes.
            Registry.SetValue(RegistryPath, key, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// SetRegistry [string]
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetRegistry(String key, String value)
        {
            // Passing a string makes Registry.SetValue create a REG_SZ value, and it creates the
            // key as well if it is missing.
            Registry.SetValue(RegistryPath, key, value);
        }

        /// <summary>
        /// Export Registry
        /// </summary>
        public void ExportRegistry()
        {
            // destroy old registery values
            try
            {
                using RegistryKey regKey = Registry.CurrentUser.OpenSubKey(OldRegistryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);

                // A null key means no older settings remain. The copy step is then skipped and
                // only the key renames below run.
                if (regKey != null)
                {
                    // Copy old value on new registery
                    foreach (String name in regKey.GetValueNames())
                    {
                        // Each old value is rewritten as its string form under the current path;
                        // for example, a DWORD 1 becomes "1", which GetBoolRegistry and
                        // GetDoubleRegistry both accept. The old value is deleted right after it
                        // is copied.
                        String value = regKey.GetValue(name).ToString();

                        SetRegistry(name, value);
                        regKey.DeleteValue(name);
                    }
                    // Delete subkey on old registery
                    foreach (String subName in regKey.GetSubKeyNames())
                    {
                        regKey.DeleteSubKeyTree(subName);
                    }

                    // Destroy old path
                    Registry.CurrentUser.DeleteSubKey(OldRegistryPath);
                    using RegistryKey oldParent = Registry.CurrentUser.OpenSubKey(OldParentRegistryPath);
                    // The parent key is removed only when nothing else is left under it. The
                    // null-conditional makes a missing parent compare as not zero, so no deletion
                    // is tried.
                    if (oldParent?.SubKeyCount == 0)
                        Registry.CurrentUser.DeleteSubKey(OldParentRegistryPath);
                }

                #region From DISCONNECT - Not Auto Connect - URL Redirect
                // Each renamed setting is read with the matching getter before the old name is
                // deleted. A second run finds nothing under the old names and changes nothing.
                if (registryKey.GetValue("fromDisconnect") != null)
                {
                    SetRegistry("from_disconnect", GetBoolRegistry("fromDisconnect"));
                    DeleteRegistry("fromDisconnect");
                }

                if (registryKey.GetValue("notReconnect") != null)
                {
                    SetRegistry("not_reconnect", GetBoolRegistry("notReconnect"));
                    DeleteRegistry("notReconnect");
                }

                if (registryKey.GetValue("url_call") != null)
                {
                    SetRegistry("link_url", GetStrRegistry("url_call"));
                    DeleteRegistry("url_call");
                }
                #endregion

                #region Remember Param
                if (registryKey.GetValue("remember_me") != null)
                {
                    // GetDoubleRegistry gives -1 for a value it cannot read as a number, so any
                    // stored value other than 1 turns both remember flags off.
                    if (GetDoubleRegistry("remember_me") == 1)
                    {
                        SetRegistry("remember_logins", true);
                        SetRegistry("remember_password", true);
                    }
                    else
                    {
                        SetRegistry("remember_logins", false);
                        SetRegistry("remember_password", false);
                    }
                }
                // Runs even when the value is absent, because DeleteRegistry ignores missing
                // names.
                DeleteRegistry("remember_me");
                #endregion Remember Param
            }
            catch (Exception e)
            {
                Message.Error("(Tools::ExportRegistry)", e);
            }
        }

        /// <summary>
        /// Get Str Registry
        /// </summary>
        public String GetStrRegistry(String key)
        {
            // "NULL" marks an absent value. Both an absent value and a stored literal "NULL"
            // return "".
            String res = Registry.GetValue(RegistryPath, key, "NULL").ToString();

            if (res == "NULL")
            {
                return "";
            }
            return res;
        }


        /// <summary>
        /// Get Double Registry
        /// </summary>
        public double GetDoubleRegistry(String key)
        {
            // Returns -1 when the value is missing or is neither a double nor a numeric string.
            // For example, "1.5" gives 1.5 and "abc" gives -1. A DWORD is read as an int, which
            // matches neither branch, so it also gives -1.
            double res = -1;
            object value = Registry.GetValue(RegistryPath, key, res);
            if (value == null) return res;

            // Accepte les Key float ou double en registry
            if (value is double)
            {
                return (double)value;
            }

            if (value is string s && double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double parsed))
            {
                return parsed;
            }
            return res;
        }

        /// <summary>
        /// Get Boolean Registry
        /// </summary>
        public bool GetBoolRegistry(String key)
        {
            bool res;
            // Mapping: "1" gives true, "0" gives false, and a missing value gives false. Anything
            // else goes through Convert.ToBoolean, so "True" and "False" work and any other text
            // throws FormatException to the caller.
            Object obj = Registry.GetValue(RegistryPath, key, "NULL");

            switch (obj)
            {
                case "1":
                    res = true;
                    break;
                case "0":
                    res = false;
                    break;
                case null:
                case "NULL":
                    res = false;
                    break;
                default:
                    res = Convert.ToBoolean(obj.ToString());
                    break;
            }
            return res;
        }

        /// <summary>
        /// SaveData
        /// </summary>
        public void SaveData()
        {
            if (_saveDbList == null)
            {
                return;
            }
            // For each pending key, a cached number takes precedence over a cached string, and a
            // key found in neither cache is skipped. For example, "user_param_zoom" updates the
            // row named "zoom". A key shorter than 11 characters makes Substring throw.
            _saveDbList.ForEach(item =>
            {
                double doubleDictionnary = 0;
                if (_dataDoubleDictionnary.TryGetValue(item, out doubleDictionnary))
                {
                    ExecuteSqlCommand("UPDATE user_param SET data = @data WHERE name = @name;", doubleDictionnary.ToString(CultureInfo.InvariantCulture), item.Substring(11, item.Count() - 11));
                }
                else
                {
                    String stringDictionnary;
                    if (_dataStringDictionnary.TryGetValue(item, out stringDictionnary))
                    {
                        string sql = "UPDATE user_param SET data = @data WHERE name = @name;";
                        ExecuteSqlCommand(sql, stringDictionnary, item.Substring(11, item.Count() - 11));
                    }
                }
            });
        }

        /// <summary>
        /// GetDoubleDB Table style
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public double GetDoubleDB(Tools.table table, String name)
        {
            // The first call for a key reads the string from the database, parses it with
            // invariant culture and moves the key from the string cache to the number cache. Later
            // calls return the cached number without querying. When no row matches, GetStringDB
            // returns "" and double.Parse throws FormatException.
            String nameData = GetPrefixDB(table) + name;
            double doubleDictionnary = 0;
            if (!_dataDoubleDictionnary.TryGetValue(nameData, out doubleDictionnary))
            {
                doubleDictionnary = double.Parse(GetStringDB(table, name), CultureInfo.InvariantCulture);
                _dataStringDictionnary.Remove(nameData);
                _dataDoubleDictionnary.Add(nameData, doubleDictionnary);
            }
            return doubleDictionnary;
        }

        /// <summary>
        /// GetDoubleDB by default tabel style
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public double GetDoubleDB(String name)
        {
            // Shorthand that reads from the style table, so the cache key gets the "interface_"
            // prefix.
            return GetDoubleDB(Tools.table.style, name);
        }

        /// <summary>
        /// GetThicknessDB
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Thickness GetThicknessDB(String name)
        {
            // A default Thickness has all four sides at zero; it is returned for a blank name.
            Thickness thicknessDictionnary = new Thickness();

            if (!String.IsNullOrWhiteSpace(name))
            {
                // This cache key uses "style_", not the "interface_" prefix that GetPrefixDB gives
                // the style table, so margins and numbers from the same table sit in separate
                // cache entries.
                String nameData = "style_" + name;
                if (!_dataMarginDictionary.TryGetValue(nameData, out thicknessDictionnary))
                {
                    // The stored text must hold four comma-separated numbers in the order left,
                    // top, right, bottom.
                    thicknessDictionnary = StrToThickness(GetStringDB(Tools.table.style, name));
                    _dataStringDictionnary.Remove(nameData);
                    _dataMarginDictionary.Add(nameData, thicknessDictionnary);
                }
            }
            return thicknessDictionnary;
        }

        /// <summary>
        /// GetZoom from regitry
        /// </summary>
        /// <returns></returns>
        public double GetZoom()
        {
            // A missing or unreadable zoom setting comes back as -1.
            return GetDoubleRegistry("zoom");
        }

        /// <summary>
        /// GetThicknessDB with specific parameter
        /// </summary>
        /// <param name="name"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public Thickness GetThicknessDB(String name, double left, double top, double right, double bottom, Tools.op operation)
        {
            // Thickness is a value type, so the adjustments below change a copy and leave the
            // cached margin untouched. For example, a stored (10,5,10,5) with mult and (2,1,2,1)
            // gives (20,5,20,5).
            Thickness thicknessDictionnary = GetThicknessDB(name);

            switch (operation)
            {
                case Tools.op.add:
                    thicknessDictionnary.Left   += left;
                    thicknessDictionnary.Top    += top;
                    thicknessDictionnary.Right  += right;
                    thicknessDictionnary.Bottom += bottom;
                    break;
                case Tools.op.sub:
                    thicknessDictionnary.Left   -= left;
                    thicknessDictionnary.Top    -= top;
                    thicknessDictionnary.Right  -= right;
                    thicknessDictionnary.Bottom -= bottom;
                    break;
                case Tools.op.mult:
                    thicknessDictionnary.Left   *= left;
                    thicknessDictionnary.Top    *= top;
                    thicknessDictionnary.Right  *= right;
                    thicknessDictionnary.Bottom *= bottom;
                    break;
                case Tools.op.div:
                    // A zero divisor leaves that side unchanged instead of dividing. For example,
                    // div with (2,0,2,0) on (10,5,10,5) gives (5,5,5,5).
                    if (left   != 0 ) thicknessDictionnary.Left   /= left;
                    if (top    != 0 ) thicknessDictionnary.Top    /= top;
                    if (right  != 0 ) thicknessDictionnary.Right  /= right;
                    if (bottom != 0 ) thicknessDictionnary.Bottom /= bottom;
                    break; 
            }
            return thicknessDictionnary;
        }

        /// <summary>
        /// ExecuteSqlCommand
        /// </summary>
        /// <param name="sql"></param>
        public void ExecuteSqlCommand(String sql)
        {
            using System.Data.SQLite.SQLiteCommand command = _db.CreateCommand();
            // The statement runs through ExecuteReader and the reader is disposed at once. No
            // parameters are bound, so the SQL must be complete text.
            command.CommandText = sql;
            using System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
        }

        /// <summary>
        /// ExecuteSqlCommand with data and name parameters
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="data"></param>
        /// <param name="name"></param>
        private void ExecuteSqlCommand(String sql, String data, String name)
        {
            using System.Data.SQLite.SQLiteCommand command = _db.CreateCommand();
            // Both values are bound as strings, including numbers that SaveData has already
            // formatted with invariant culture.
            command.CommandText = sql;
            command.Parameters.AddWithValue("@data", data);
            command.Parameters.AddWithValue("@name", name);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// GetBookmarkDB
        /// </summary>
        public void GetBookmarkDB()
        {
            using System.Data.SQLite.SQLiteCommand commandBookmark = _oldBookmarks.CreateCommand();
            // Each old row gives an id and two text columns, which are passed as first and last
            // name to the two-string SearchInDirectory; that method bookmarks any matches on the
            // server. The row is then deleted whether or not anything matched, so running this
            // again does not repeat the work.
            commandBookmark.CommandText = "SELECT * FROM bookmark ;";
            using System.Data.SQLite.SQLiteDataReader readerBookmark = commandBookmark.ExecuteReader();
            while (readerBookmark.Read())
            {
                int id            = readerBookmark.GetInt32(0);
                String number     = readerBookmark.GetString(1);
                String directory  = readerBookmark.GetString(2);

                SearchInDirectory(number, directory);
    
                using System.Data.SQLite.SQLiteCommand commandDataBookmark = _oldBookmarks.CreateCommand();

                commandDataBookmark.CommandText = "DELETE FROM bookmark WHERE id = " + id + " ; ";
                using System.Data.SQLite.SQLiteDataReader reader = commandDataBookmark.ExecuteReader();
            }
        }

        /// <summary>
        /// GetStringDB
        /// </summary>
        public String GetStringDB(Tools.table table, String name)
        {
            // The language table returns its "fr" column and the image, style and user_param
            // tables return "data". The table name comes from the enum, so only those fixed names
            // are put into the SQL text, and the row name is bound as a parameter. The first
            // matching row's first column is returned, or "" when there is none.
            String retval = "";
            using System.Data.SQLite.SQLiteCommand command = _db.CreateCommand();
            switch (table)
            {
                case Tools.table.language:
                    command.CommandText = "SELECT " + table.ToString() + ".fr FROM " + table.ToString() + " WHERE  " + table.ToString() + ".name = @name ;";
                    break;
                case Tools.table.image:
                case Tools.table.style:
                case Tools.table.user_param:
                    command.CommandText = "SELECT " + table.ToString() + ".data FROM " + table.ToString() + " WHERE  " + table.ToString() + ".name = @name ;";
                    break;
                case Tools.table.bookmark:
                    break;
            }
            command.Parameters.AddWithValue("@name", name);

            using System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                return reader.GetString(0);
            }

            return retval;
        }

        /// <summary>
        /// GetSupervisions
        /// </summary>
        /// <param name="uiStorage"></param>
        /// <returns></returns>
        public List<SupervisionData> GetSupervisions(string uiStorage)
        {
            // Works in two steps: the uiStorage JSON gives the supervision JSON string, which is
            // then turned into a list. Any failure on the way yields an empty list.
            String supervisionJson = Tools.Inst.GetSupervisionStorageJson(uiStorage);
            return Tools.Inst.FormatSupervisionContact(supervisionJson);
        }

        /// <summary>
        /// GetUser
        /// </summary>
        /// <returns></returns>
        public UserEntity GetUser()
        {
            // Keeps the first user fetched and returns it on later calls even if the server data
            // changes, while GetUserEntity fetches again on every call. When WebServices is null
            // it returns null without caching, so a later call can try again.
            if(_user != null)
            {
                return _user;
            }
            else if (Tools.Inst.WindowsApi.WebServices != null)
            {
                _user = Tools.Inst.WindowsApi.WebServices.GetUser();
                return _user;
            }
            return null;
            
        }

        /// <summary>
        /// GetUserEntity
        /// </summary>
        /// <returns></returns>
        public UserEntity GetUserEntity()
        {
           
            if (Tools.Inst.WindowsApi.WebServices != null)
            {
                return Tools.Inst.WindowsApi.WebServices.GetUser();
            }
            return null;

        }

        /// <summary>
        /// GetUiStorage
        /// </summary>
        /// <returns></returns>
        public string GetUiStorage()
        {
            // Returns "" when there is no user or no data, and the storage readers turn that into
            // empty lists.
            UserEntity user = this.GetUserEntity();

            if (user != null && user.data != null)
            {
                return user.data.uiStorage;
            }

            return "";
        }

        /// <summary>
        /// Get bookmark storage
        /// </summary>
        /// <param name="uiStorage"></param>
        /// <returns></returns>
        public List<ContactBookmark> GetBookmarkStorage(string uiStorage)
        {
            // Same two-step decoding as GetSupervisions, using the "bookmark" entry of uiStorage.
            String supervisionJson = Tools.Inst.GetBookmarksStorageJson(uiStorage);
            return Tools.Inst.FormatBookmarkContact(supervisionJson);
        }

        /// <summary>
        /// UpdateBookmarkStorage
        /// </summary>
        public void UpdateBookmarkStorage()
        {
            // Runs only once per user profile, guarded by a registry flag. The flag is set at the
            // end even when WebServices is null or the user fetch fails, so nothing is retried
            // later.
            if (Tools.Inst.GetBoolRegistry("update_bookmarks") == true) return;
            List<ContactBookmark> bookmarkList = new List<ContactBookmark>();

            if (Tools.Inst.WindowsApi.WebServices != null)
            {
                UserEntity user = Tools.Inst.WindowsApi.WebServices.GetUser();
                if (user.Status == StatusWebServices.SUCCESS)
                {
                    String currentBookmarksJSON = Tools.Inst.GetBookmarksStorageJson(user.data.uiStorage);

                    List<ContactBookmark> currentBookmarksList = FormatBookmarkContact(currentBookmarksJSON);
                    currentBookmarksList.AddRange(bookmarkList);
                    // Keeps the first entry for each (id, type) pair, so the server list is sent
                    // back without duplicate bookmarks.
                    currentBookmarksList = currentBookmarksList.GroupBy(x => new { x.id, x.type }).Select(y => y.First()).ToList();

                    Tools.Inst.WindowsApi.WebServices.PatchBookmarkStorage(currentBookmarksList);

                   
                }
            }
            Tools.Inst.SetRegistry("update_bookmarks",true);
        }

        /// <summary>
        /// IsBookmark
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public bool IsBookmark(object contact)
        {
            // A company contact counts as bookmarked when its GetId matches an entry of type
            // contact, user or perso. Any other object is treated as a DataContactUser and matches
            // only perso entries on contactId, and objects of any other type give false.
            if (contact is DataContactCompany)
            {
                DataContactCompany company = contact as DataContactCompany;
                return _contactBookmarksList.Exists(delegate (ContactBookmark item)
                {
                    return (item.id == company.GetId()  && ( item.type == "contact" || item.type == "user" || item.type == "perso"));
                });
            }
            else
            {
                DataContactUser user = contact as DataContactUser;
                return user != null && _contactBookmarksList.Exists(delegate (ContactBookmark item)
                {
                    return (item.id == user.contactId && item.type == "perso");
                });
            }
        }

        /// <summary>
        /// CheckForInternetConnection
        /// </summary>
        /// <returns></returns>
        public static bool CheckForInternetConnection()
        {
            // Any failure to open the remote endpoint counts as no connection and is logged;
            // WebClient raises an HTTP error status as a WebException, so that case is included.
            // The call blocks the calling thread until the request finishes or fails.
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead("http://clients3.google.com/generate_204"))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Message.Error("(Tools:CheckForInternetConnection)", e);
                return false;
            }
        }

        /// <summary>
        /// GetTimeFormat 
        /// </summary>
        /// <param name="duration"></param>
        /// <returns></returns>
        public string GetTimeFormat(long duration)
        {
            // Splits a count of seconds into parts: 3725 gives 1 hour, 62 - 60 = 2 minutes and
            // 3725 - (120 + 3600) = 5 seconds, so "01:02:05". 125 gives "02:05" because the hours
            // part is left out when it is zero. The initial value of timer is always overwritten.
            long Hours = duration / 60 / 60;
            long Minutes = (duration / 60) - (Hours * 60);
            long Seconds = duration - (((Minutes * 60)) + (((Hours * 60) * 60)));
            String timer = duration.ToString();
            if (Hours > 0)
            {
                timer = Hours.ToString("00") + ":" + Minutes.ToString("00") + ":" + Seconds.ToString("00");
            }
            else
            {
                timer = Minutes.ToString("00") + ":" + Seconds.ToString("00");
            }

            return timer;
        }

        /// <summary>
        /// DeleteBookmarkApi
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        public void DeleteBookmarkApi(String id, String type)
        {
            // The current list is fetched fresh from the server, every entry with the same id and
            // type is removed, and the rest is deduplicated and patched back. Errors, including a
            // user without data, are logged and not thrown.
            try
            {
                if (Tools.Inst.WindowsApi.WebServices != null)
                {
                    UserEntity user = Tools.Inst.WindowsApi.WebServices.GetUser();
                    String currentBookmarksJSON = Tools.Inst.GetBookmarksStorageJson(user.data.uiStorage);

                    List<ContactBookmark> currentBookmarksList = FormatBookmarkContact(currentBookmarksJSON);

                    currentBookmarksList.RemoveAll((item) => item.id == id && item.type == type);

                    currentBookmarksList = currentBookmarksList.GroupBy(x => new { x.id, x.type }).Select(y => y.First()).ToList();

                    Tools.Inst.WindowsApi.WebServices.PatchBookmarkStorage(currentBookmarksList);

                }
            }
            catch (Exception e)
            {
                Message.Error("(Tools:DeleteBookmarkApi)", e);
            }
        }

        /// <summary>
        ///  AddBookmarkApi
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        public void AddBookmarkApi(String id, String type)
        {
            try
            {
                if (Tools.Inst.WindowsApi.WebServices != null)
                {
                    UserEntity user = Tools.Inst.WindowsApi.WebServices.GetUser();
                    String currentBookmarksJSON = Tools.Inst.GetBookmarksStorageJson(user.data.uiStorage);

                    List<ContactBookmark> currentBookmarksList = FormatBookmarkContact(currentBookmarksJSON);

                    // The new entry is appended last and the dedupe keeps the first of each (id,
                    // type), so an existing identical bookmark stays and no duplicate is sent.
                    currentBookmarksList.Add(new ContactBookmark(id, type));

                    currentBookmarksList = currentBookmarksList.GroupBy(x => new { x.id, x.type }).Select(y => y.First()).ToList();
                    
                    Tools.Inst.WindowsApi.WebServices.PatchBookmarkStorage(currentBookmarksList);
                }
            }
            catch (Exception e)
            {
                Message.Error("(Tools:AddBookmarkApi)", e);
            }
        }

        /// <summary>
        ///  AddSupervisionApi
        /// </summary>
        /// <param name="button"></param>
        public void AddSupervisionApi(SupervisionData button)
        {
            try
            {
                if (Tools.Inst.WindowsApi.WebServices != null)
                {
                    UserEntity user = Tools.Inst.WindowsApi.WebServices.GetUser();
                    String currentSupervisionStorageJSON = Tools.Inst.GetSupervisionStorageJson(user.data.uiStorage);

                    List<SupervisionData> currentsupervisionStorageList = FormatSupervisionContact(currentSupervisionStorageJSON);

                    // An entry with the same id is replaced in place, keeping its position;
                    // otherwise the button is appended. The GroupBy below drops only entries that
                    // are equal in all five listed fields.
                    if (currentsupervisionStorageList.Find(contact => contact.id == button.id) != null)
                    {
                        currentsupervisionStorageList[currentsupervisionStorageList.FindIndex(contact => contact.id == button.id)] = button;
                    } else { 
                        currentsupervisionStorageList.Add(button); 
                    }

                    currentsupervisionStorageList = currentsupervisionStorageList.GroupBy(x => new { x.id, x.label, x.function, x.orderTag, x.@params }).Select(y => y.First()).ToList();

                    Tools.Inst.WindowsApi.WebServices.PatchSupervisionStorage(currentsupervisionStorageList);
                }
            }
            catch (Exception e)
            {
                Message.Error("(Tools:AddSupervisionApi)", e);
            }
        }

        /// <summary>
        /// PatchSupervisionApi
        /// </summary>
        /// <param name="supervisions"></param>
        public void PatchSupervisionApi(List<SupervisionData> supervisions)
        {
            try
            {
                if (Tools.Inst.WindowsApi.WebServices != null)
                {
                    UserEntity user = Tools.Inst.WindowsApi.WebServices.GetUser();
                    String currentSupervisionStorageJSON = Tools.Inst.GetBookmarksStorageJson(user.data.uiStorage);

                    // The list passed in is what gets sent, after dropping later entries that
                    // repeat an id; the first entry for each id wins.
                    supervisions = supervisions.GroupBy(x => new { x.id }).Select(y => y.First()).ToList();

                    Tools.Inst.WindowsApi.WebServices.PatchSupervisionStorage(supervisions);
                }
            }
            catch (Exception e)
            {
                Message.Error("(Tools:PatchSupervisionApi)", e);
            }
        }

        /// <summary>
        /// Search in Directory
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static Dictionary<String, String> SearchInDirectory(String number)
        {
            // Static lookup over the in-memory directory lists. The searched number and every
            // candidate field go through the same E.164 normalization, so spacing and national or
            // international writing do not affect matching. A company match runs after the user
            // match and overwrites name and mail. When a name is found it replaces the identifier;
            // otherwise the identifier stays the normalized number and mail stays "".
            String number_format = Tools.Inst.FormatNumberToE164(number.Trim());
            Dictionary<String, String> informations = new Dictionary<string, string>()
                { { "identifier", number_format }, { "mail", "" } };
            try
            {
                DataContactUser datauser = DirectoryPanel.DataContactUserList.Find(x =>
                    (x.telephone == null ? "" : Tools.Inst.FormatNumberToE164(x.telephone.Trim())).Equals(number_format)
                    || (x.mobile == null ? "" : Tools.Inst.FormatNumberToE164(x.mobile)).Equals(number_format));
                if (datauser != null)
                {
                    informations["name"] = datauser.firstname + " " + datauser.lastname;
                    informations["mail"] = datauser.mail;
                }
                DataContactCompany datacompany = DirectoryPanel.DataContactCompanyList.Find(x =>
                    (x.telephone == null ? "" : Tools.Inst.FormatNumberToE164(x.telephone.Trim())).Equals(number_format)
                    || (x.mobile == null ? "" : Tools.Inst.FormatNumberToE164(x.mobile)).Equals(number_format)
                    || (x.e164 == null ? "" : Tools.Inst.FormatNumberToE164(x.e164)).Equals(number_format)
                    || (x.s164 == null ? "" : Tools.Inst.FormatNumberToE164(x.s164)).Equals(number_format)
                    );
                if (datacompany != null)
                {
                    informations["name"] = datacompany.firstname + " " + datacompany.lastname;
                    informations["mail"] = datacompany.mail;
                }

                if (informations.ContainsKey("name")){
                    informations["identifier"] = informations["name"];
                }
                return informations;
            }
            catch (Exception e)
            {
                Message.Error("(Tools:SearchInDirectory)", e);
            }
            return informations;
        }

        /// <summary>
        /// Search in Directory and add the matching contacts to bookmarks
        /// </summary>
        /// <param name="firstname"></param>
        /// <param name="lastname"></param>
        public void SearchInDirectory(String firstname, String lastname)
        {
            try
            {
                // Names match exactly and case-sensitively, and both remote lists are fetched on
                // every call. A user match is bookmarked as "perso" through contactId and a
                // company match as "user" through GetId. Each AddBookmarkApi call makes its own
                // fetch-and-patch round trip.
                DataContactUser datauser = Tools.Inst.WindowsApi.WebServices.GetContactUser().data.Find(x =>
                    (x.firstname != null && x.firstname.Equals(firstname))
                    && (x.lastname != null && x.lastname.Equals(lastname)));
                DataContactCompany datacompany = Tools.Inst.WindowsApi.WebServices.GetContactCompany().data.Find(x =>
                  (x.firstname != null && x.firstname.Equals(firstname))
                  && (x.lastname != null && x.lastname.Equals(lastname)));
                if (datauser != null)
                {
                    AddBookmarkApi(datauser.contactId, "perso");
                }
                if (datacompany != null)
                {
                    AddBookmarkApi(datacompany.GetId(), "user");
                }

            }
            catch (Exception e)
            {
                Message.Error("(Tools:SearchInDirectory)", e);
            }
        }


        /// <summary>
        /// SearchGravatar
        /// </summary>
        /// <param name="uri_to_image"></param>
        /// <param name="ellipse"></param>
        /// <param name="label"></param>
        public async void SearchGravatar(String uri_to_image, Ellipse ellipse, TextBlock label)
        {
            // Declared async void, so the caller cannot await it; every exception is handled here.
            // A HEAD request first checks that the image exists, then BitmapImage loads it with
            // its own request. A non-OK answer leaves the ellipse unchanged and the label visible.
            try
            {
                using HttpClient client = new HttpClient(new HttpClientHandler() { UseDefaultCredentials = true });
                using HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Head, uri_to_image);
                using HttpResponseMessage responseMessage = await client.SendAsync(requestMessage);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    ImageBrush imageBrush = new ImageBrush();
                    ImageSource imageSource = new BitmapImage(new Uri(uri_to_image));
                    imageBrush.ImageSource = imageSource;

                    if (ellipse != null)
                    {
                        ellipse.Fill = imageBrush;
                    }
                    label.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                Message.Error("(Tools:SearchGravatar)", e);
            }
        }

        /// <summary>
        /// BuildGravatarURL
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static string BuildGravatarURL(string email)
        {
            // d=404 tells Gravatar to answer 404 when no image exists for the hash. SearchGravatar
            // relies on that to keep the text label in place.
            return "http://www.gravatar.com/avatar/" + HashEmailForGravatar(email) + "?=300&d=404";
        }

        /// <summary>
        /// HashEmailForGravatar
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static string HashEmailForGravatar(string email)
        {
            // Hashes the email bytes from Encoding.Default with MD5 and writes the 16-byte hash as
            // 32 lowercase hex characters. The text is hashed exactly as passed in.
            byte[]  data    = MD5.Create().ComputeHash(Encoding.Default.GetBytes(email));
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }

        /// <summary>
        /// Format Phone Number To E164 format
        /// </summary>
        /// <param name="number"></param>
        public String FormatNumberToE164(String number)
        {

            // The steps are: null gives ""; a string of only digits, '+' and spaces has its spaces
            // removed; a four-character result is returned as it is; and text with any other
            // character is returned unchanged.
            if (number == null)
            {
                return "";
            }

            if (IsDigitsOnly(number))
            {
                number = number.Replace(" ", "");
            }

            // Wilcard ?
            if (number.Length == 4)
            {
                return number;
            }

            if (String.IsNullOrWhiteSpace(number) || !IsDigitsOnly(number))
            {
                return number;
            }
 
            try
            {

                // Numbers starting with '+' are parsed with no default region, and all others are
                // read as French numbers; for example, "01 23 45 67 89" becomes "0123456789", then
                // "+33123456789". A parse failure is logged and the space-stripped number is
                // returned.
                if (number.StartsWith("+"))
                {
                    return _phoneNumberUtil.Format(_phoneNumberUtil.Parse(number, string.Empty), PhoneNumberFormat.E164);
                }
                return _phoneNumberUtil.Format(_phoneNumberUtil.Parse(number, "FR"), PhoneNumberFormat.E164);
            }
            catch (Exception e)
            {
                Message.Error("(Tools:FormatNumberToE164)", e);
            }
            return number;
        }

        /// <summary>
        /// Check if is digit
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool IsDigitsOnly(string str)
        {
            // Accepts digits, '+' in any position, and spaces. An empty string counts as digits
            // only, and char.IsDigit also accepts decimal digits from other scripts.
            foreach (char c in str)
            {
                if (!char.IsDigit(c) && !c.Equals('+') && c != ' ')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// FormatPhoneNumberToNational
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public String FormatNumberToNational(String number)
        {

            // Converts to the French national layout; for example, "+33123456789" becomes "01 23
            // 45 67 89". A number that libphonenumber does not consider possible is returned
            // unchanged.
            if (number != null && IsDigitsOnly(number)) {
                number = number.Replace(" ", "");
            }

            if (String.IsNullOrWhiteSpace(number) || !IsDigitsOnly(number) )
            {
                return number;
            }

            try
            {
                if (!_phoneNumberUtil.IsPossibleNumber(_phoneNumberUtil.Parse(number, "FR")))
                {
                    return number;
                }
                if (number.StartsWith("+"))
                {
                    return _phoneNumberUtil.Format(_phoneNumberUtil.Parse(number, ""), PhoneNumberFormat.NATIONAL);
                }
                return _phoneNumberUtil.Format(_phoneNumberUtil.Parse(number, "FR"), PhoneNumberFormat.NATIONAL);
            }
            catch (Exception e)
            {
                Message.Error("(Tools:FormatNumberToNational)", e);
            }
            return number;
        }

        /// <summary>
        /// FormatPhoneNumberToNational
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public String FormatNumberToNationalFormat(String number)
        {

            // Same steps as FormatNumberToNational, but the formatted result also goes through
            // CheckPhoneNumber, so "+33123456789" becomes "0123456789". Inputs rejected by the
            // early checks are returned without stripping, while the fallback after a failed parse
            // is stripped.
            if (number != null && IsDigitsOnly(number))
            {
                number = number.Replace(" ", "");
            }

            if (String.IsNullOrWhiteSpace(number) || !IsDigitsOnly(number))
            {
                return number;
            }

            try
            {
                if (!_phoneNumberUtil.IsPossibleNumber(_phoneNumberUtil.Parse(number, "FR")))
                {
                    return number;
                }
                if (number.StartsWith("+"))
                {
                    return CheckPhoneNumber(_phoneNumberUtil.Format(_phoneNumberUtil.Parse(number, ""), PhoneNumberFormat.NATIONAL));
                }
                return CheckPhoneNumber(_phoneNumberUtil.Format(_phoneNumberUtil.Parse(number, "FR"), PhoneNumberFormat.NATIONAL));
            }
            catch (Exception e)
            {
                Message.Error("(Tools:FormatNumberToNationalFormat)", e);
            }
            return CheckPhoneNumber(number);
        }


        /// <summary>
        /// CheckPhoneNumber
        /// </summary>
        /// <param name="p_number"></param>
        /// <returns></returns>
        public String CheckPhoneNumber(String p_number)
        {
            try
            {
                // Removes every non-digit character, including '+'; for example, "+33 1" gives
                // "331". A null input makes Replace throw inside the try, and the result is "".
                var regex = new Regex(@"[^\d]");

                return regex.Replace(p_number, "");
            }
            catch (Exception e)
            {
                Message.Error("(Tools:GetSupervisionStorageJson)", e);
                return "";
            }
        }

        /// <summary>
        /// Get Supervision Storage Json
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public String GetSupervisionStorageJson(String json)
        {
            // uiStorage must be a JSON object whose values are strings, and its "supervision"
            // value is itself JSON text that FormatSupervisionContact decodes. A missing key, a
            // JSON null or a parse error all give "".
            if (json == null) return "";
            try
            {
                Dictionary<string, string> dictionnary = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                if (dictionnary != null)
                {
                    if (dictionnary.ContainsKey("supervision"))
                    {
                        return dictionnary["supervision"];
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                Message.Error("(Tools:GetSupervisionStorageJson)", e);
                return "";
            }
        }

        /// <summary>
        /// Get Bookmarks Storage Json
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public String GetBookmarksStorageJson(String json)
        {
            // Same decoding as GetSupervisionStorageJson, but reads the "bookmark" entry.
            if (json == null) return "";
            try
            {
                Dictionary<string, string> dictionnary = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                if (dictionnary != null)
                {
                    if (dictionnary.ContainsKey("bookmark"))
                    {
                        return dictionnary["bookmark"];
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                Message.Error("(Tools:GetBookmarksStorageJson)", e);
                return "";
            }
        }

        /// <summary>
        /// FormatBookmarkContact
        /// </summary>
        public List<ContactBookmark> FormatBookmarkContact(String json)
        {
            // Always returns a list. Blank input gives an empty list, and malformed JSON or a JSON
            // null is logged and also gives an empty list, because AddRange(null) throws inside
            // the try.
            List<ContactBookmark> bookmarkContactList = new List<ContactBookmark>();

            try
            {
                if (!String.IsNullOrWhiteSpace(json))
                {
                    bookmarkContactList.AddRange(JsonConvert.DeserializeObject<List<ContactBookmark>>(json));
                }
            }
            catch (Exception e)
            {
                Message.Error("(Tools:FormatBookmarkContact)", e);
            }

            return bookmarkContactList;
        }

        /// <summary>
        /// Contact Id need to patch more than one or need to add supervision on empty storage
        /// </summary>
        public List<SupervisionData> FormatSupervisionContact(String json)
        {
            // Same rules as FormatBookmarkContact; callers that change and patch the result start
            // from an empty list when storage holds nothing.
            List<SupervisionData> supervisionContactList = new List<SupervisionData>();

            try
            {
                if (!String.IsNullOrWhiteSpace(json))
                {
                    supervisionContactList.AddRange(JsonConvert.DeserializeObject<List<SupervisionData>>(json));
                }
            }
            catch (Exception e)
            {
                Message.Error("(Tools:FormatSupervisionContact)", e);
            }

            return supervisionContactList;
        }

        /// <summary>
        /// Clean Phone Number for copy
        /// </summary>
        /// <param name="number"></param>
        public String CleanPhoneNumber(String number)
        {
            // Null, empty or whitespace-only input gives String.Empty; anything else is only
            // trimmed.
            if (!String.IsNullOrWhiteSpace(number))
            {
                return number.Trim();
            }
            return String.Empty;
        }

        /// <summary>
        /// Get Avatar color
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public SolidColorBrush GetAvatarcolor(String text)
        {
            // For example, "AB" sums to 65 + 66 = 131, and 131 % 3 = 2, so the third color is
            // chosen. Blank text always gets the first color.
            long pos = 0;
            if (!String.IsNullOrWhiteSpace(text))
            {
                long res = 0;
                for (int i = 0; i < text.Length; i++)
                {
                    res += text[i];
                }
                pos = res % _colorList.Count;
            }

            return (SolidColorBrush)new BrushConverter().ConvertFrom(_colorList[(int)pos]);
        }

        /// <summary>
        /// String to SolidColorBrush
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private SolidColorBrush StrToSolidColorBrush(String str)
        {
            // Takes "r,g,b" or "a,r,g,b" with alpha first. The parts are parsed in the current
            // culture, and a value above 255 or fewer than three parts throws.
            if (String.IsNullOrWhiteSpace(str)) {
                return null;
            }
            string[] strArray = str.Split(',');
            if (strArray.Count() == 4)
            {
                return new SolidColorBrush(Color.FromArgb(byte.Parse(strArray[0]), byte.Parse(strArray[1]), byte.Parse(strArray[2]), byte.Parse(strArray[3])));
            }
            return new SolidColorBrush(Color.FromRgb(byte.Parse(strArray[0]), byte.Parse(strArray[1]), byte.Parse(strArray[2])));
        }

        /// <summary>
        /// String to Thickness
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private Thickness StrToThickness(String str)
        {
            // Null gives a zero margin, and "10,5,10,5" gives left 10, top 5, right 10, bottom 5.
            // An empty string or fewer than four parts throws.
            if(str == null)
            {
                return new Thickness(0,0,0,0);
            }
            string[] strArray = str.Split(',');
            return new Thickness(double.Parse (strArray[0], CultureInfo.InvariantCulture), double.Parse(strArray[1], CultureInfo.InvariantCulture), double.Parse(strArray[2], CultureInfo.InvariantCulture), double.Parse(strArray[3], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// GetPrefixDB depend on table
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private String GetPrefixDB(Tools.table table)
        {
            // The bookmark table has no prefix and gets "". The 11 characters of "user_param_" are
            // what SaveData strips from its keys.
            switch (table)
            {
                case Tools.table.image:
                    return "image_";
                case Tools.table.style:
                    return "interface_";
                case Tools.table.language:
                    return "language_";
                case Tools.table.user_param:
                    return "user_param_";
            }
            return "";  
        }

        /// <summary>
        /// Get Viewbox from image table
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Viewbox GetViewbox(String name)
        {
            // The image table stores XAML markup. Its root must be a Viewbox or the cast throws
            // InvalidCastException, and an empty string fails to parse.
            return (Viewbox)XamlReader.Parse(GetStringDB(Tools.table.image, name));
        }

        /// <summary>
        /// ValidateToCallCTI
        /// </summary>
        /// <param name="line_id"></param>
        /// <returns></returns>
        public bool ValidateToCallCTI(String line_id)
        {
            try
            {
                 // Returns true only when the user fetch succeeds and one of the user's Tty
                 // entries has the model exactly "CTI" (case-sensitive) and the same line id. Any
                 // error gives false.
                 UserEntity user = Tools.Inst.WindowsApi.WebServices.GetUser();

                if (user.Status == StatusWebServices.SUCCESS)
                {
                    foreach (DataTty ctiMos in user.data.Tty)
                    {
                        
                        if ( (string.Compare(ctiMos.model, "CTI") == 0 && (ctiMos.lineId.Equals(line_id))))
                        {
                            return true;
                        }
                    }

                }
            }
            catch(Exception e)
            {
                Message.Error("(Tools:ValidateToCallCTI)", e);
            }

            return false;
        }

        /// <summary>
        /// RemoveButton
        /// </summary>
        /// <param name="button"></param>
        public void RemoveButton(SupervisionData button)
        {
            // Reads the current remote list fresh, removes the first entry with the same id and
            // sends the rest back through PatchSupervisionApi. Nothing is sent when the id is not
            // found.
            List<SupervisionData> supervisions = Tools.Inst.GetSupervisions(GetUiStorage());
            int position = supervisions.FindIndex(select => select.id.Equals(button.id));
            if (position != -1)
            {
                supervisions.RemoveAt(position);
                PatchSupervisionApi(supervisions);
            }
        }

        /// <summary>
        /// DeviceState Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotificationClient_DeviceStateChanged(object sender, DeviceStateChangedEventArgs e)
        {
            // Runs on the audio notification thread. Dispatcher.Invoke blocks until the UI thread
            // has refreshed the popup's lists and selections, and nothing is refreshed while the
            // popup is hidden.
            try
            {
                if (e.DeviceId != null)
                {
                    MMDevice dev = this.deviceEnumerator.GetDevice(e.DeviceId);
                    Message.Debug("OnDeviceStateChanged " + dev.DeviceFriendlyName + " (" + e.DeviceState.ToString() + ")");

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (AudioPoUp.IsShow)
                        {
                            AudioPoUp.UpdateComboboxs();
                            AudioPoUp.UpdateSelectedComboboxs();
                        }
                    });
                }

            } catch (Exception r)
            {
                Message.Error("(Tools::NotificationClient_DeviceStateChanged)", r);
            } 

        }

        /// <summary>
        /// NotificationClient_DefaultDeviceChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotificationClient_DefaultDeviceChanged(object sender, DefaultDeviceChangedEventArgs e)
        {
            try
            {
                if (e.DeviceId != null)
                {
                    // For render and capture devices, the friendly name is looked up in the
                    // matching Amsip list and its index is saved on a background thread so the
                    // notification thread is not held. FindIndex gives -1 when the name is absent,
                    // and that -1 is passed on. Other data flows save nothing but still refresh
                    // the popup selection.
                    MMDevice dev = this.deviceEnumerator.GetDevice(e.DeviceId);

                    if (e.DataFlow == DataFlow.Render)
                    {
                        new Thread(() =>
                        {
                            Thread.CurrentThread.IsBackground = true;
                            Amsip.SaveAudioOut(Amsip.GetListSoundOut().FindIndex(p => p == dev.DeviceFriendlyName));
                        }).Start();
                    }
                    else if (e.DataFlow == DataFlow.Capture)
                    {
                        new Thread(() =>
                        {
                            Thread.CurrentThread.IsBackground = true;
                            Amsip.SaveAudioIn(Amsip.GetListSoundIn().FindIndex(p => p == dev.DeviceFriendlyName));
                        }).Start();
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (AudioPoUp.IsShow)
                        {
                            AudioPoUp.UpdateSelectedComboboxs();
                        }
                    });

                }
            }
            catch (Exception r)
            {
                Message.Error("(Tools::NotificationClient_DefaultDeviceChanged)", r);
            } 
        }

        public static string AppName { get { return _appName; } }

        public static string OldAppName { get { return _oldappName; } }

        public static string CompanyName { get { return _companyName; } }

        /// <summary>
        /// The static Registry.GetValue and SetValue need a path that starts with the hive name.
        /// This is the same subkey that registryKey opens.
        /// </summary>
        public string RegistryPath { get { return @"HKEY_CURRENT_USER\Software\Bridevio\Softphone"; } }

        /// <summary>
        /// Relative to HKEY_CURRENT_USER; ExportRegistry reads the values here and then removes the
        /// key.
        /// </summary>
        public string OldRegistryPath { get { return @"Software\Evvelin\cti"; } }

        public string OldParentRegistryPath { get { return @"Software\Evvelin"; } }

        public WindowsApi WindowsApi
        {
            get
            {
                return _windowsApi;
            }
            set
            {
                _windowsApi = value;
            }
        }

        public MMNotificationClient NotificationClient
        {
            get
            {
                return this.notificationClient;
            }
            set
            {
                this.notificationClient = value;
            }
        }

        public MMDeviceEnumerator DeviceEnumerator
        {
            get
            {
                return this.deviceEnumerator;
            }
            set
            {
                this.deviceEnumerator = value;
            }
        }



        public WindowsApi.PhoneInfo LineInfo
        {
            get
            {
                return _lineInfo;
            }
            set
            {
                _lineInfo = value;
            }
        }

        public MessagePopUp PopupMessage
        {
            get
            {
                return _popupMessage;
            }
            set
            {
                _popupMessage = value;
            }
        }

        /// <summary>
        /// Creates an empty popup on first access and stores it through PopupMessage, so later
        /// reads return the same object until PopupMessage is replaced.
        /// </summary>
        public MessagePopUp GetPopupMessage
        {
            get
            {
                if (PopupMessage == null)
                {
                    PopupMessage = new MessagePopUp("", "", false);
                }
                return PopupMessage;
            }
        }


        public List<ContactBookmark> ContactBookmarksList
        {
            get
            {
                return _contactBookmarksList;
            }
            set
            {
                _contactBookmarksList = value;
            }
        }

        public List<SupervisionData> SupervisionDataList
        {
            get
            {
                return _supervisionDataList;
            }
            set
            {
                _supervisionDataList = value;
            }
        }

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static Tools Inst
        {
            get
            {
                // Takes the lock on every access. The constructor opens the databases, so the
                // first call pays that cost, and if the constructor throws, instance stays null
                // and the next access tries again.
                lock (padlock)
                {
                    if (instance == null)
                    {
                        Message.Debug("(Tools::Inst) Instanciation of Tools");
                        instance = new Tools();
                    }
                    return instance;
                }
            }
        }

        internal void ExportBookmark()
        {
            // Reads old bookmarks only when the constructor found and opened an older bookmark
            // database.
            if (_oldBookmarks != null)
                GetBookmarkDB();
        }

        /// <summary>
        /// FormatButtonLineId
        /// </summary>
        /// <param name="lineIdNotFormated"></param>
        /// <returns></returns>
        public String FormatButtonLineId(String lineIdNotFormated)
        {
            // For example, "0I12" is returned unchanged and "1;1;0;34" becomes "0W34". A line id
            // with no known prefix is returned as it is.
            foreach (String item in _supervisionList)
            {
                if (lineIdNotFormated.StartsWith(item))
                {
                    return lineIdNotFormated;
                }
            }

            foreach (String item in _ringList)
            {
                if (lineIdNotFormated.StartsWith(item))
                {
                    return "0W" + lineIdNotFormated.Substring(item.Length);
                }
            }

            foreach (String item in _parkList)
            {
                if (lineIdNotFormated.StartsWith(item))
                {
                    return "0W" + lineIdNotFormated.Substring(item.Length);
                }
            }
            return lineIdNotFormated;
        }
    }
}
