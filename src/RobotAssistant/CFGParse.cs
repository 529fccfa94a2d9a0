/*
 * Loads and saves the local settings through SharpConfig: user name and password under the General
 * section, and the map image path with its real width and height under the uwb section. Both
 * methods log any exception instead of throwing it.
 */
using System;

using SharpConfig;
namespace RobotAssistant
{
    public class LocalConfigEntity
    {
        public string User;
        public string Passw;
        public string Mappath;
        public int Realwidth;
        public int Realheight;
    }


    public class CFGParse
    {
        public static LocalConfigEntity GetLocalConfig(string path)
        {
            LocalConfigEntity entity = new LocalConfigEntity();
            // Any failure, such as a missing file or an unparsable value, stops reading at that
            // point. Fields read before it keep their values, the rest stay null or 0, and the
            // entity is still returned.
            try
            {
                var configuration = Configuration.LoadFromFile(path);
                Section section = configuration["General"];
                entity.User = section["User"].StringValue;
                entity.Passw = section["Password"].StringValue;

                section = configuration["uwb"];
                entity.Mappath = section["Mappath"].StringValue;
                entity.Realwidth = section["Realwidth"].IntValue;
                entity.Realheight = section["Realheight"].IntValue;
            }
            catch (Exception e)
            {
                Shell.WriteLine(Shell.Level_Error, e.Message+e.StackTrace);

            }
            return entity;
        }
        public static void SaveToFile(string path,LocalConfigEntity entity)
        {
            try
            {
                var configuration = new Configuration();
                // Section and key names must match those in GetLocalConfig, or a saved file will
                // not read back. Note that the field Passw is stored under the key Password.
                configuration["General"]["User"].StringValue = entity.User;
                configuration["General"]["Password"].StringValue = entity.Passw;
                configuration["uwb"]["Mappath"].StringValue = entity.Mappath;
                configuration["uwb"]["Realwidth"].IntValue = entity.Realwidth;
                configuration["uwb"]["Realheight"].IntValue = entity.Realheight;
                configuration.SaveToFile(path);
               
            }
            catch (Exception e)
            {
                Shell.WriteLine(Shell.Level_Error, e.Message + e.StackTrace);

            }
        }
    }
}
