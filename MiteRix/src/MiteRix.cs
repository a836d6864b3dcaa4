using System;
using System.Collections;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Data.Common;
using Newtonsoft.Json;
using System.IO;
using System.Threading.Tasks;
using System.Data;

namespace MiteRix {


	/// <summary>
	/// All state is static, so the whole process shares one connection and one step-by-step query
	/// (sqlCmd and sqlReader) at a time. Each public method returns a JSON envelope built by
	/// DataHelper.FormatJsonData, except the few that return plain strings.
	/// </summary>
	public static class MiteRix {
		//Private static field
		// db connection and all is static private
		private static SQLiteConnection dbCon;
		private static SQLiteCommand sqlCmd;
		private static SQLiteDataReader sqlReader;

		//Static contructor
		static MiteRix() {
			// The resolver has to be attached here, before any method runs, because the SQLite and
			// Json types used below are loaded through it when the runtime cannot find them on
			// disk.
			SQLEmbedDLL ();
		}


		private static void SQLEmbedDLL() {
			Console.WriteLine ("SQLEmbedDLL");
			// Adding embeded dll resolver, loads the requested assembly from the embedded resources.

			try{
				Console.WriteLine ("SQLEmbedDLL 0");
				AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(
					(sender, args) => {
						Console.WriteLine ("SQLEmbedDLL 1");
						// Only the simple assembly name is used, so the version and culture in the
						// request are ignored. For example, a request for "System.Data.SQLite,
						// Version=..., Culture=neutral" looks up the resource
						// "MiteRix.System.Data.SQLite.dll".
						string resourceName = "MiteRix." + new System.Reflection.AssemblyName(args.Name).Name + ".dll";

						Console.WriteLine ("SQLEmbedDLL 2: " + resourceName);
						using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
						{
							if (stream != null) {
								try {
									Console.WriteLine ("SQLEmbedDLL 3");
									// The buffer is sized from stream.Length, and the whole
									// resource is read in one Read call before Assembly.Load is
									// given the bytes.
									byte[] assemblyData = new byte[stream.Length];
									Console.WriteLine ("SQLEmbedDLL 4");
									stream.Read(assemblyData, 0, assemblyData.Length);
									Console.WriteLine ("SQLEmbedDLL 5");
									return System.Reflection.Assembly.Load(assemblyData);
								} catch(Exception ex) {
									Console.WriteLine (ex.ToString ());
									return null;
								}
							} else {
								Console.WriteLine ("Resource not found!");
								// Returning null from AssemblyResolve tells the runtime this
								// handler could not supply the assembly, so the normal load
								// failure follows.
								return null;
							}
						}
					});
				Console.WriteLine ("SQLEmbedDLL 6");
			} catch( Exception e){
				Console.WriteLine (e.ToString());
			}


			Console.WriteLine ("SQLEmbedDLL 7");
		}

		/// <summary>
		/// The returned 0.0 is a constant and carries no status from the registration.
		/// </summary>
		public unsafe static double RegisterCallbacksSQL(char* arg1, char* arg2, char* arg3, char* arg4) {
			GMSHelper.RegisterCallbacksSQL (arg1, arg2, arg3, arg4);
			return 0.0;
		}

		public static String SQLiteOpenDB(String filename) 
		{
			
			String documentsPath = GMSHelper.GetDocumentsPath ();
			Console.WriteLine ("pathSome:" + documentsPath);

			String returnValue = "";

			if (filename == null || filename == "") {
				return DataHelper.FormatJsonData( DataHelper.ReturnState.Error, "SQLiteOpenDB:FAILED: filename doesn't exist." , "");
			}

			// The filename is taken as relative to the documents folder. An absolute filename
			// would replace the folder, because that is how Path.Combine works.
			String fullDBPath = Path.Combine ( documentsPath, filename);
			try{  

				if (File.Exists (fullDBPath) == false) {
					Console.WriteLine ("SQLiteOpenDB: Create :" + fullDBPath);
					// The handle is closed at once so the file is not held open when SQLite opens
					// it. SQLite treats the new zero-length file as an empty database.
					File.Create (fullDBPath).Close ();
				} else {
					Console.WriteLine ("SQLiteOpenDB: Open : " + fullDBPath);
				}
					
				// The new connection replaces whatever dbCon held before, which is disposed first,
				// and every later call uses this one.
				if (dbCon != null) dbCon.Dispose ();
				dbCon =  new SQLiteConnection("Data Source=" + fullDBPath);
				dbCon.Open();

				if( ConnectionOpen() ){
					Console.WriteLine("SQLiteOpenDB - SUCCESS , coonnection state: " + dbCon.State);
					returnValue = DataHelper.FormatJsonData( DataHelper.ReturnState.Success, "SQLiteOpenDB:SUCCESS:" , "");
				} else {
					Console.WriteLine("SQLiteOpenDB - FAILED , connection state: " + dbCon.State);
					returnValue = DataHelper.FormatJsonData( DataHelper.ReturnState.Fail, "SQLiteOpenDB:FAILED:" , "");
				}
					
			}catch(Exception e){
				Console.WriteLine("Exception caught " + e);
				returnValue = DataHelper.FormatJsonData(DataHelper.ReturnState.Error, "SQLiteOpenDB:FAILED:" + e.ToString(), "");
			}

			return returnValue;
		}

		public static String SQLiteCloseDBAsync() 
		{
			
			//Closes the connection if it is open, otherwise does nothing
			String returnValue = "";

			if (ConnectionOpen()) {
				dbCon.Close();
				// This reports Fail if Close left the connection in any state other than Closed.
				if (dbCon.State == ConnectionState.Closed) {
					Console.WriteLine ("SQLiteCloseDB - SUCCESS , coonnection state: " + dbCon.State);
					returnValue = DataHelper.FormatJsonData (DataHelper.ReturnState.Success, "SQLiteCloseDB:SUCCESS:", "");
				} else {
					Console.WriteLine ("SQLiteCloseDB - ERROR , couldn't close connection: " + dbCon.State);
					returnValue = DataHelper.FormatJsonData (DataHelper.ReturnState.Fail, "SQLiteCloseDB:SUCCESS:", "");
				}
			} else {
				Console.WriteLine ("SQLiteCloseDB - FAILED , Conections is already closed or busy(connecting) at the moment." + (dbCon == null ? "" : dbCon.State.ToString()));
				returnValue = DataHelper.FormatJsonData (DataHelper.ReturnState.Error, "SQLiteCloseDB:SUCCESS:", "");
			}


			return returnValue;
		}

		public static String SQLiteExecuteSQL(String sql) {
			
			Console.WriteLine ("SQLiteExecuteSQL: " + sql);
			String returnValue = "";
			if (ConnectionOpen ()) {
				try{
					using (var cmd = dbCon.CreateCommand ()) {
						cmd.CommandText = sql;
						int result = cmd.ExecuteNonQuery ();
						Console.WriteLine ("SQLiteExecuteSQL - SUCCESS with result: " + result);
						returnValue = DataHelper.FormatJsonData(DataHelper.ReturnState.Success,"SQLiteExecuteSQL:SUCCESS:", "");
					}
				}catch( SQLiteException e){
					Console.WriteLine ("SqliteException caught: " + e);
					returnValue = DataHelper.FormatJsonData(DataHelper.ReturnState.Fail, e.Message, "");
				}
			}else{
				Console.WriteLine ("SQLiteExecuteSQL - FAILED , db connection isn't open.");
				returnValue = DataHelper.FormatJsonData(DataHelper.ReturnState.Error,"SQLiteExecuteSQL:FAILED", "");
			}


			return returnValue;
		}

		public static String SQLiteExecuteSQLAsync(String sql) {
			
			Console.WriteLine ("SQLiteExecuteSQLAsync: " + sql);

			// The GUID is returned at once. The result arrives later through an async event keyed
			// by the same GUID, so the caller must match on it.
			String _guid = GMSHelper.GetStringGUID ();

			// The task is not awaited. This method returns before the SQL has run.
			DoSQLiteExecuteSQLAsync (sql, _guid);

			return DataHelper.FormatJsonData (DataHelper.ReturnState.Success, _guid, "");
		}

		public static async Task DoSQLiteExecuteSQLAsync(String sql, String guid) {
			
			// The connection open at the call is taken now, so a later close or reopen can't
			// point this SQL at another database.
			SQLiteConnection _con = dbCon;
			bool _return = await Task.Run ( async () => 
				{ 
					using( SQLiteCommand cmd = new SQLiteCommand(sql, _con ) ){
						bool succeeded = false;
						try{
							// The result is Success only if ExecuteNonQueryAsync completes. Any
							// exception, such as a closed connection, turns into a Fail event for
							// the same GUID.
							await cmd.ExecuteNonQueryAsync();
							succeeded = true;
						}catch( Exception ){
							succeeded = false;
						}
						return succeeded;
					} 
				}
			);

			DataHelper.ReturnState _returnState = DataHelper.ReturnState.Fail;
			if (_return) {
				_returnState = DataHelper.ReturnState.Success;
			} 
			string _jsonData = DataHelper.FormatJsonData( _returnState, guid, "");
			GMSHelper.GMSGenerateAsyncEvent (guid, _jsonData);

			Console.WriteLine ("DoSQLiteExecuteSQLAsync Done? : " + _return.ToString());
		}

		public static String SQLiteQueryOpen(String sql) 
		{
			//Create a command and select data from db.
			//Open a reader to traverse tables.

			Console.WriteLine ("SQLiteQueryOpen - sql: " + sql);

			if(!ConnectionOpen()){
				return DataHelper.FormatJsonData(DataHelper.ReturnState.Error , "SQLiteQueryOpen:FAILED, db connection not open.", "");
			}
			String returnValue = "";
			try{
				
				// The command and reader stay open in static fields until SQLiteQueryClose is
				// called, as it is here first for a query left open. The reader starts before the
				// first row.
				SQLiteQueryClose ();
				sqlCmd = dbCon.CreateCommand();
				sqlCmd.CommandText = sql;
				sqlReader = sqlCmd.ExecuteReader();
				returnValue = DataHelper.FormatJsonData(DataHelper.ReturnState.Success, "SQLiteQueryOpen:SUCCESS:", "");
			} catch( SQLiteException e) {
				Console.WriteLine ("SQLiteQueryOpen Crashed with message: " + e.Message);
				returnValue = DataHelper.FormatJsonData (DataHelper.ReturnState.Fail, "SQLiteQueryOpen:FAILED:", "");
			}

			return returnValue;
		}

		public static String SQLiteQueryGetNext() 
		{
			
			//Read next row, by default calls the first row.
			if (sqlReader == null) {
				Console.WriteLine ("SQLiteQueryGetNext - SqlReader doesn't exist!");
				return DataHelper.FormatJsonData (DataHelper.ReturnState.Error, "SQLiteQueryGetNext:FAILED", "");
			} else if (sqlReader.Read ()) {
				Console.WriteLine ("SQLiteQueryGetNext SUCCESS ");
				return DataHelper.FormatJsonData (DataHelper.ReturnState.Success, "SQLiteQueryGetNext:SUCCESS", "");
			} else {
				Console.WriteLine ("SQLiteQueryGetNext FAILED, there is no next? ");
				return DataHelper.FormatJsonData (DataHelper.ReturnState.Fail, "SQLiteQueryGetNext:FAILED", "");
			}
		}

		public static String SQLiteQueryGetData(String col) 
		{

			Console.WriteLine ("SQLiteQueryGetData with col: " + col);

			if (sqlReader == null) {
				Console.WriteLine ("SQLiteQueryGetData - sqlReader is null!");
				return DataHelper.FormatJsonData (DataHelper.ReturnState.Error , "reader is null", "");
			}
			else {
				//ziskaj index z nazvu stlpca
				int _index = DataHelper.GetColumnIndex (sqlReader, col);

				//create  maps to store data.
				Hashtable mainMap = new Hashtable();
				//add col names to map, with id.
				String colNames = "id," + col;
				mainMap.Add("column_names", colNames);
				Hashtable dataMap = new Hashtable();

				//counter
				int counter = 0;
				//read the remaining rows of the open reader.
				while (sqlReader.Read()) {
					//res tuple
					Hashtable _map = new Hashtable ();
					//add id to _map
					_map.Add("id", sqlReader.GetValue(0));
					//add selected columnt to _map
					_map.Add(col, sqlReader.GetValue(_index));
					//add _map to output data
					dataMap.Add(counter.ToString(), _map);

					//iterate counter by 1;
					counter++;
				}
				//count number of rows.
				mainMap.Add("row_count", counter);
				//add output data to main map
				mainMap.Add("data", dataMap);

				//convert to json string
				String jsonFinal = JsonConvert.SerializeObject(mainMap, Formatting.None);
				//return
				return DataHelper.FormatJsonData( DataHelper.ReturnState.Success , "QueryGetData - SUCCESS", jsonFinal);
			}
		}

		public static String SQLiteQueryGetDataAsync(String col) {
			Console.WriteLine ("SQLiteQuerySelectAsync started: " + col);
			String _guid = GMSHelper.GetStringGUID ();

			DoSQLiteQueryGetDataAsync (col, _guid);

			return DataHelper.FormatJsonData (DataHelper.ReturnState.Success, _guid, "");
		}
		public static async Task DoSQLiteQueryGetDataAsync(String col, String guid) {
			// This needs SQLiteQueryOpen to have run first, because it reuses that query's text.
			// The query runs again on a new command from the first row, so the shared reader's
			// position does not matter.
			String _jsonReturn;
			try{
				String _queryText = sqlCmd.CommandText;
				SQLiteConnection _con = dbCon;
				_jsonReturn = await Task.Run(async () =>{ 
						using( SQLiteCommand cmd = new SQLiteCommand(_queryText, _con ) )
						using( DbDataReader reader = await cmd.ExecuteReaderAsync() ){
							// An empty result still yields a Success event, but with an empty data
							// string instead of JSON.
							if ( reader.HasRows == false) {
								//get out with empty string.
								return  "";
							}

							//create final reurn map
							Hashtable mainMap = new Hashtable ();

							//ziskaj index z nazvu stlpca
							int _index = DataHelper.GetColumnIndex (reader, col);
							//String which column are we selecting.
							//And add "id" for clarification.
							String colNames = "id," + col;

							//add to return map
							mainMap.Add("column_names", colNames);

							Hashtable dataMap = new Hashtable();

							//counter
							int counter = 0;
							while (await reader.ReadAsync()) {
								//make tuple
								Hashtable _map = new Hashtable();
								_map.Add("id", reader.GetValue(0));
								_map.Add(col, reader.GetValue(_index));
								//add to return map;
								dataMap.Add(counter.ToString(), _map);

								//iterate counter by 1;
								counter++;
							}

							//add data to mainMap
							mainMap.Add ("data", dataMap);
							//count number of rows.
							mainMap.Add ("row_count", counter);
							//Convert the map to json string
							//return json, this will be converted to  data assosiative array on GML side, then sent to user via generated event.
							return JsonConvert.SerializeObject(mainMap, Formatting.None);
						}
					});
			}catch(Exception e){
				// Without an open query, or on any failure of the query, the event carries Error.
				Console.WriteLine("DoSQLiteQueryGetDataAsync - failed: " + e.Message);
				GMSHelper.GMSGenerateAsyncEvent(guid, DataHelper.FormatJsonData(DataHelper.ReturnState.Error, guid, ""));
				return;
			}
			Console.WriteLine("DoSQLiteQueryGetDataAsync - _jsonReturn : " + _jsonReturn);
			String _jsonData = DataHelper.FormatJsonData(DataHelper.ReturnState.Success, guid,_jsonReturn);
			GMSHelper.GMSGenerateAsyncEvent(guid, _jsonData);
		}

		public static String SQLiteQueryGetColumnCount() {
			
			if (sqlReader == null) {
				Console.WriteLine ("SQLiteQueryGetColumnCount - sqlReader is null!");
				return DataHelper.FormatJsonData (DataHelper.ReturnState.Error , "reader is null", "");
			}else{
				Console.WriteLine ("SQLiteQueryGetColumnCount with column count: " + sqlReader.FieldCount );
				// The column count travels in the message field of the envelope, not in the data
				// field.
				return DataHelper.FormatJsonData (DataHelper.ReturnState.Success , sqlReader.FieldCount.ToString() , "");
			}
		}

		public static String SQLiteQueryGetRowCount() {
			//iterate trough while next returns true while counting.
			if (sqlReader == null) {
				Console.WriteLine ("sqlReader is null!");
				return DataHelper.FormatJsonData (DataHelper.ReturnState.Error , "FAILED - rowCount: ", "");
			}
			else {
				int rowCount = 0;
				// Counting uses up the shared reader. After this, SQLiteQueryGetNext returns Fail
				// and SQLiteQueryGetData returns no rows until the query is opened again.
				while (sqlReader.Read()) {
					rowCount++;
				}
				Console.WriteLine ("SQLiteQueryGetRowCount with row count: " + rowCount );
				return DataHelper.FormatJsonData (DataHelper.ReturnState.Success , "SUCCESS - rowCount: " + rowCount.ToString() , "");
			};
		}

		public static String SQLiteQuerySelect(String sql) 
		{
			Console.WriteLine ("SQLiteQuerySelect - sql: " + sql);

			try{
				
				using (var cmd = dbCon.CreateCommand ()) {
					cmd.CommandText = sql;
					using (var reader = cmd.ExecuteReader ()) {
						//Find columns
						int colNum = reader.FieldCount;
						//create map to store data and number of rows - in order to allow looping over all data.
						Hashtable mainMap = new Hashtable();

						//counter
						int counter = 0;

						//array containing data with one tuple with index being column number
						List<Hashtable> rowsList = new List<Hashtable> ();

						Console.WriteLine ("SQLiteQuerySelect - reader.HasRows: " + reader.HasRows );
						while (reader.Read()) {
							//For one row the structure would look like this:
							//value0: 	[ {col3 : val3}, 	{col4 : val4}, 	 {col5 : val5}	 ]
							//value1: 	[ {col3 : val3}, 	{col4 : val4}, 	 {col5 : val5}	 ]
							//__valueN..
							//create hashmap for adding data with key = column
							Hashtable _map = new Hashtable ();
							//add this data to hashtable as col, data pairs
							for (int i = 0; i < colNum; i++) {
								// Hashtable.Add throws when two result columns share a name, for
								// example the same column name from two joined tables. Here that
								// exception lands in the catch below as an Error.
								_map.Add( reader.GetName(i), reader.GetValue(i));
							}


							rowsList.Add (_map);


							//iterate counter by 1;
							counter++;
						}

						//add rows to main map
						mainMap.Add ("rows", rowsList);
						//count number of rows.
						mainMap.Add ("row_count", counter);
						//and finaly column names, as its usefull for GML to set it up with new structures.
						String colNames = DataHelper.GetColumnNames (reader, colNum);
						mainMap.Add ("column_names", colNames);
						Console.WriteLine ("SQLiteQuerySelect - colNames : " + colNames);
						//convert map to json string
						String jsonFinal = JsonConvert.SerializeObject( mainMap );

						//return
						return DataHelper.FormatJsonData(DataHelper.ReturnState.Success, "SQLiteQuerySelect:SUCCESS", jsonFinal);
					}
				}
			}catch (Exception e) {
				Console.Write ("SQLiteQuerySelect - crasjed: " + e.Message);
				return DataHelper.FormatJsonData(DataHelper.ReturnState.Error, "SQLiteQuerySelect:FAILED", "");
			}
		}

		public static String SQLiteQuerySelectAsync(String sql) {
			Console.WriteLine ("SQLiteQuerySelectAsync started: " + sql);
			String _guid = GMSHelper.GetStringGUID ();
			Console.WriteLine ("DoSQLiteQuerySelectAsync - _guid: " + _guid);
			DoSQLiteQuerySelectAsync (sql, _guid);

			return DataHelper.FormatJsonData (DataHelper.ReturnState.Success, _guid, "");
		}

		public static async Task DoSQLiteQuerySelectAsync(String sql, String guid) {
			Console.WriteLine ("DoSQLiteQuerySelectAsync - sql: " + sql );
			if (ConnectionOpen () == false) {
				Console.WriteLine ("DoSQLiteQuerySelectAsync - Connection is closed, do we want new one?");
			}

			String _jsonReturn;
			try{
				SQLiteConnection _con = dbCon;
				_jsonReturn = await Task.Run(async () =>{ 
						using( SQLiteCommand cmd = new SQLiteCommand(sql, _con ) )
						using( DbDataReader reader = await cmd.ExecuteReaderAsync() ){
							// As in the other background query, no rows gives a Success event with
							// an empty data string.
							if ( reader.HasRows == false) {
								//get out with empty string.
								return  "";
							}
							//Find columns
							int colNum = reader.FieldCount;
							//create  maps to store data and  - return assosiative array with number of rows - in order to allow looping over all data.
							Hashtable data = new Hashtable();
							//counter
							int counter = 0;

							//array containing data with one tuple with index being column number
							List<Hashtable> rowList = new List<Hashtable> ();

							while (reader.Read()) {
								//For one row the structure would look like this:
								//value0: 	[ {col3 : val3}, 	{col4 : val4}, 	 {col5 : val5}	 ]
								//value1: 	[ {col3 : val3}, 	{col4 : val4}, 	 {col5 : val5}	 ]
								//__valueN..
								//create hashmap for adding data with key = column
								Hashtable _map = new Hashtable ();
								//add this data to hashtable as col, data pairs
								for (int i = 0; i < colNum; i++) {
									// A duplicate column name throws here too, and the catch
									// below sends an Error event.
									_map.Add( reader.GetName(i), reader.GetValue(i));
								}


								rowList.Add (_map);


								//iterate counter by 1;
								counter++;
							}

							//add rows to data
							data.Add ("rows", rowList);
							//add row count
							data.Add ("row_count", counter);
							//and finaly column names, as its usefull for GML to set it up with new structures.
							String colNames = DataHelper.GetColumnNames (reader, colNum);
							data.Add ("column_names", colNames);
							//convert map to json string and return it
							return JsonConvert.SerializeObject( data );
						}
					});
			}catch(Exception e){
				// A closed connection or a failing query gives an Error event, as SQLiteQuerySelect
				// returns Error.
				Console.WriteLine("DoSQLiteQuerySelectAsync - failed: " + e.Message);
				GMSHelper.GMSGenerateAsyncEvent(guid, DataHelper.FormatJsonData(DataHelper.ReturnState.Error, guid, ""));
				return;
			}
			String _jsonData = DataHelper.FormatJsonData(DataHelper.ReturnState.Success, guid,_jsonReturn);
			GMSHelper.GMSGenerateAsyncEvent (guid, _jsonData);
		}

		public static String SQLiteGetAllTableName() {
			// Only entries of type 'table' are listed, sorted by name, so views and indexes are
			// left out.
			String sql = "SELECT name FROM sqlite_master WHERE type='table' ORDER BY name";
			if(ConnectionOpen() == false){
				Console.WriteLine ("Connecton not opened.. ");
				return DataHelper.FormatJsonData (DataHelper.ReturnState.Error , "False", "");
			}

			try{
				using (var cmd = dbCon.CreateCommand ()) {
					cmd.CommandText = sql;
					using (var reader = cmd.ExecuteReader ()) {
						List<Hashtable> rowList = new List<Hashtable> ();
						while (reader.Read ()) {
							Hashtable _map = new Hashtable ();
							_map.Add ("name", reader.GetValue (0));
							rowList.Add(_map);
						}
						Hashtable data = new Hashtable ();
						data.Add ("rows", rowList);
						String jsonString = JsonConvert.SerializeObject (data);
						return DataHelper.FormatJsonData (DataHelper.ReturnState.Success , "All good", jsonString);
					}
				}
			}catch( SQLiteException e){
				Console.WriteLine ("SQLiteException : " + e.Message);
				return DataHelper.FormatJsonData(DataHelper.ReturnState.Fail , "False", ""); 
			}
		}


		public static String CheckSystemStorage() 
		{
			/*
			 * - Check if storage is found
			 * - Return Fail if not and handle this event in GML
			*/
			double _value = GMSHelper.CheckSystemStorageInfo ();

			// A negative value from CheckSystemStorageInfo means the storage could not be reached.
			// Otherwise the value itself is the success message.
			if (_value < 0) {
				return DataHelper.FormatJsonData (DataHelper.ReturnState.Fail, "Drive couldn't be accesed or it doesn't exist.", "");
			} else
				return DataHelper.FormatJsonData (DataHelper.ReturnState.Success, _value.ToString (), "");
		}

		public static String SQLiteQueryClose() {
			// This method returns plain text, not the JSON envelope the other calls use.
			if (sqlCmd == null)
				return "SQLiteQueryClose - Faild, already closed";
			// The reader is closed before the command is disposed. It is cleared only when it was
			// still open.
			if(sqlReader != null && sqlReader.IsClosed == false)
			{
				sqlReader.Close ();
				sqlReader = null;
			}
			sqlCmd.Dispose ();
			sqlCmd = null;
			Console.WriteLine ("SQLiteQueryClose");
			return  "SQLiteQueryClose - SUCCESS";
		}

		public static String SQLiteGetLibVersion() {
			if(ConnectionOpen() == false){
				Console.WriteLine ("Connecton not opened.. ");
				return DataHelper.FormatJsonData(DataHelper.ReturnState.Error ,"False", "");
			}

			String sql = "SELECT SQLITE_VERSION()";
			using(var cmd = new SQLiteCommand (sql, dbCon)){
				try{	
					// ExecuteScalar returns the first column of the first row, which here is the
					// SQLite library version string.
					String version = cmd.ExecuteScalar().ToString();
					Console.WriteLine ("SQLiteGetLibVersion with result: " + version );
					return DataHelper.FormatJsonData(DataHelper.ReturnState.Success ,version, "");
				}
				finally {
					cmd.Dispose();
				}
			}
		}

		public static String GetDocumentsPath() {
			Console.WriteLine ("GetDocumentsPath: " + GMSHelper.GetDocumentsPath ());
			return DataHelper.FormatJsonData(DataHelper.ReturnState.Success, GMSHelper.GetDocumentsPath(), "");
		}
		
		public static String GetDefaultFolderName() {
			return GMSHelper.GetDefaultFolderName();
		}

		public static String SetDefaultFolderName(String value) {
			
			GMSHelper.SetDefaultFolderName (value);
			// This returns the name as GMSHelper holds it after the set, not the value that was
			// passed in.
			return GMSHelper.GetDefaultFolderName ();
		}

		//END OF EXPORT FUNCTIONS

		//Private methods
		private static bool ConnectionOpen() {
			// A connection that was never opened counts as not open, so callers do not need to
			// check for null themselves.
			if (dbCon == null) {
				return false;
			}
			// Only the Open state counts. Connecting, Broken and Closed are all treated as not
			// open.
			return dbCon.State == ConnectionState.Open;
		}
	}
}
