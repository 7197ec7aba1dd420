/*
 * Reads and saves print colour presets: red, green and blue values, brightness and a lock flag.
 */
using System;
using System.Linq;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Persistance.Entities;

namespace Dorvetec.Trinethra.Repositories.Db
{
    /// <summary>
    /// Print colour preset of the settings repository.
    /// </summary>
    public partial class SettingsRepository
    {
        public PrintSettings GetPrintSettings()
        {
            try
            {
                // With several rows, the one with the lowest PrintID wins; with none, or on an
                // error, which is logged, the result is null.
                return context.PrintSettings.OrderBy(p => p.PrintID).Select(p => new PrintSettings
                {
                    PrintSettingsID = p.PrintID,
                    IsLock = p.IsLock,
                    RedValue = p.RedValue,
                    GreenValue = p.GreenValue,
                    BlueValue = p.BlueValue,
                    Brightness = p.Brightness
                }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while fetching print settings", ex);
                return null;
            }
        }

        private int UpdatePrintSettings(PrintSettings settings)
        {
            try
            {
                // A PrintSettingsID that matches no row, such as 0 for a preset never saved, adds
                // a new row instead of failing.
                var dbSettings = context.PrintSettings.Where(p => p.PrintID == settings.PrintSettingsID).FirstOrDefault();
                if (dbSettings == null)
                {
                    dbSettings = new PrintSetting();
                    context.PrintSettings.Add(dbSettings);
                }
                dbSettings.IsLock = settings.IsLock;
                dbSettings.RedValue = settings.RedValue;
                dbSettings.GreenValue = settings.GreenValue;
                dbSettings.BlueValue = settings.BlueValue;
                dbSettings.Brightness = settings.Brightness;
                context.SaveChanges();
                // The key the database assigned is written back into settings as well as returned,
                // so a later save updates that row rather than adding another; -1 means the save
                // failed and was logged.
                settings.PrintSettingsID = dbSettings.PrintID;
                return dbSettings.PrintID;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while saving print settings", ex);
                return -1;
            }
        }
    }
}
