/*
 * Defines the log record and the copy of it sent to the host app. MyLog is stamped with the
 * current UTC time and caps info in both its constructor and the info setter, so later assignments
 * are shortened too. MyLogDto(MyLog) copies the record, adds a display string for the time and
 * shortens info again with Sd.Truncate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using static LmHub.Shared.Sd;

namespace LmHub.Shared.Models
{
    #region MyLog Model sent to app
    // For sending MyLogs from the API
    public class MyLog
    {
        public MyLog() { }

        public MyLog(string _info, bool _isOk = true,
            string _logType = LOG_LOG,
            bool _raiseAlert = false)
        {
            // id: primary key - is not set 
            logDateTime = DateTime.UtcNow;
            isOk = _isOk;
            raiseAlert = _raiseAlert;
            logType = _logType;
            // Assigning through the info property runs the same cap a second time; a null _info
            // would throw on Length here, so callers must pass a string.
            info = _info.Length > 128 ? _info.Substring(0, 127) : _info;
            // json - can be set afterwards
        }
        private string _info;
        // columns that map
        public int id { get; set; }
        public DateTime logDateTime { get; set; }
        public string logType { get; set; }
        public bool isOk { get; set; }
        public bool raiseAlert { get; set; }
        public string info
        {
            get { return _info; }
            set { _info = value.Length > 128 ? value.Substring(0, 127) : value; }
        }

        public string json { get; set; }
    }
    #endregion

    #region MyLog Dto sent to app
    // For sending MyLogs to host app
    public class MyLogDto
    {
        public MyLogDto()
        {
            logDateTime = DateTime.UtcNow;
            logType = LOG_LOG;
            isOk = true;
            raiseAlert = false;
        }
        public MyLogDto(MyLog log)
        {
            id = log.id;
            logDateTime = log.logDateTime;
            // Uses the current culture's short date and short time formats, so this text differs
            // between machines with different culture settings.
            logDateTimeDisplay = log.logDateTime.ToShortDateString() + " " + log.logDateTime.ToShortTimeString();
            logType = log.logType;
            isOk = log.isOk;
            raiseAlert = log.raiseAlert;
            // Sd.Truncate returns an empty string for null and adds "..." to text over 128
            // characters, so the display value can be up to 131 characters long.
            info = Sd.Truncate(log.info, 128);
        }
        public int id { get; set; }
        public DateTime logDateTime { get; set; }
        public string logDateTimeDisplay { get; set; }
        public string logType { get; set; }
        public bool isOk { get; set; }
        public bool raiseAlert { get; set; }
        public string info { get; set; }
        public string json { get; set; }
    }
    #endregion

}
