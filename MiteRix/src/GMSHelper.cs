/*
 * Turns the runner's four function pointers into delegates, uses them to send results back as
 * async events, and keeps the databases in a folder under local application data.
 * RegisterCallbacksSQL must run before GMSGenerateAsyncEvent, because until then the delegate
 * fields are null. The folder name is shared static state, so SetDefaultFolderName changes where
 * every later path lookup points.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MiteRix {

	/// <summary>
	/// MiteRix's side of the game runner: the registered callbacks that send async events, and the
	/// documents folder that the databases live in.
	/// </summary>
	public static class GMSHelper {
		private const int EVENT_OTHER_SOCIAL = 75;
		private static GmlEventPreformAsyncDelegate GmlEventPreformAsync;
		private static GmlDsMapCreateDelegate GmlDsMapCreate;
		private static GmlDsMapAddDoubleDelegate GmlDsMapAddDouble;
		private static GmlDsMapAddStringDelegate GmlDsMapAddString;

		private static String defaultFolderName = "DoC";

		private delegate void GmlEventPreformAsyncDelegate(int map, int event_type);
		private delegate int GmlDsMapCreateDelegate(int n);
		private delegate bool GmlDsMapAddDoubleDelegate(int map, string key, double value);
		private delegate bool GmlDsMapAddStringDelegate(int map, string key, string value);

		/// <summary>
		/// The four pointers are bound by position: async event trigger, map create, add number,
		/// add string.
		/// </summary>
		public unsafe static void RegisterCallbacksSQL(char* arg1, char* arg2, char* arg3, char* arg4) {
			GmlEventPreformAsync = Marshal.GetDelegateForFunctionPointer<GmlEventPreformAsyncDelegate> (new IntPtr (arg1));
			GmlDsMapCreate = Marshal.GetDelegateForFunctionPointer<GmlDsMapCreateDelegate> (new IntPtr (arg2));
			GmlDsMapAddDouble = Marshal.GetDelegateForFunctionPointer<GmlDsMapAddDoubleDelegate> (new IntPtr (arg3));
			GmlDsMapAddString = Marshal.GetDelegateForFunctionPointer<GmlDsMapAddStringDelegate> (new IntPtr (arg4));

			Console.WriteLine ("DLL MiteRix RegisterCallbacks");
		}

		public static void GMSGenerateAsyncEvent(String guid, String jsonData) {
			// Each event gets a new map holding two strings: the GUID under "id" and the JSON
			// envelope under "data". The map is filled before the event fires, so the receiver
			// sees both.
			int map = GmlDsMapCreate.Invoke (0);
			GmlDsMapAddString.Invoke (map, "id", guid);
			GmlDsMapAddString.Invoke (map, "data", jsonData);
			GmlEventPreformAsync.Invoke (map, EVENT_OTHER_SOCIAL);
		}

		public static String GetStringGUID() {
			return Guid.NewGuid ().ToString ();
		}

		public static String GetDocumentsPath() {
			String strPath = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData), defaultFolderName);
			// The folder is created when missing, so every caller gets a path that exists,
			// including after the folder name changes.
			if (!Directory.Exists (strPath)) {
				Directory.CreateDirectory (strPath);
			}
			return strPath;
		}

		public static String GetDefaultFolderName() {
			return defaultFolderName;
		}

		public static void SetDefaultFolderName(String value) {
			defaultFolderName = value;
		}

		public static double CheckSystemStorageInfo() {
			try {
				return new DriveInfo (GetDocumentsPath ()).AvailableFreeSpace;
			} catch (Exception e) {
				Console.WriteLine ("CheckSystemStorageInfo: " + e.Message);
				// A return of -1 covers any failure, including a folder that cannot be created,
				// and callers treat any negative value as no storage.
				return -1;
			}
		}
	}
}
