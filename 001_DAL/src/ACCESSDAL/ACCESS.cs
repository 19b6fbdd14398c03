/*
 * Creates, opens, checks and deletes one Access .mdb file through the DAO engine, building its
 * location from the Name and Path fields. CreateDB and DeleteDB first call DataBaseExists, which
 * opens the file and closes it again. Each returns 0 when the file's presence or absence rules out
 * the action, 1 on success and -1 when the action throws.
 */
namespace ACCESSDAL {
    using Microsoft.Office.Interop.Access.Dao; //for som accessway
    using System;
    using System.IO;

    public class ACCESS {
        public string Name;
        public string Path;
        public DBEngine engine;
        public Database db;
        public ACCESS() { }
        public ACCESS(string File, string FilePath) {
            Name = File;
            Path = FilePath;
            // The engine is set only here, so an instance built with the parameterless constructor
            // has no engine to open or create files with.
            engine = new DBEngineClass();            
        }
        public int CreateDB() {
            if(!DataBaseExists()) {
                // Adds a trailing backslash when missing and stores it back in Path, so later
                // calls see the changed value.
                Path = (Path.LastIndexOf('\\') != Path.Length-1) ? Path+'\\' : Path;
                DirectoryInfo dri=new DirectoryInfo(Path);
                if(!dri.Exists)dri.Create();
                try {
                    engine.CreateDatabase(Path+'\\'+Name+ ".mdb", ";LANGID=0x0409;CP=1252;COUNTRY=0", System.Reflection.Missing.Value).Close();
                    return 1;
                } catch { return -1; }
            } else { return 0; }
        }
        public int DeleteDB() {
            if (DataBaseExists()) {
                try { 
                    File.Delete(Path+'\\'+Name+".mdb");
                    return 1;
                } catch { return -1; }
            } else { return 0; }
            }
        public bool DataBaseExists() {
            if (!OpenEngine()) return false;
            else { db.Close(); return true; }
        }
        /// <summary>
        /// Leaves the opened database in db; the caller must close it, as DataBaseExists does.
        /// </summary>
        public bool OpenEngine() {
            string path = Path + '\\' + Name + ".mdb"; 
            FileInfo fli = new FileInfo(path);
            if (!fli.Exists) return false;
            else{ 
                db = engine.OpenDatabase(path,System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                return true; 
            }
        }
    }
}
