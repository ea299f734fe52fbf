/*
 * Writes timestamped messages to the Unity console by level. Separately, it keeps an in-memory
 * text log made of an unbounded list plus a queue holding only the latest five entries, joined
 * into one string on request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Brateza.Log
{
    public class LogManager
    {
        private static string _logPath;
        
        private static List<string> logList;

	private static Queue<string> logQueue;//限制数量，只保存最近N条信息

	private static Level lvlThreshold;
	

	static LogManager()
	{
		_logPath = string.Empty;	
		logList = new List<string>();
		logQueue = new Queue<string>();
		lvlThreshold = Level.Error;
	}
	
	public static void SetLogThreshold(Level lvl) {
		lvlThreshold = lvl;
	}
	
	public static void SetLogPath(string path) {
		_logPath = path;
	}
	
	public static void Log(string msg,Level lvl) {
		// Produces the time, the project name and the message, separated by tabs.
		msg = string.Format("{0}\t{2}\t{1}",DateTime.Now,msg, InteConstants.PROJECT_NAME);
		switch(lvl)
		{
			case Level.Warning:
				Debug.LogWarning(msg);
				break;
			// Error and Fatal share LogError; other levels go to Debug.Log.
			case Level.Error:
			case Level.Fatal:
				Debug.LogError(msg);
				break;
			default:
				Debug.Log(msg);
				break;
		}
	}
	
	public static void Log(string msg) {
		Log(msg,Level.Info);
	}
	
	public static void Log(Exception ex)
	{
		Log(string.Format("{0}{2}{1}",ex.Message,ex.StackTrace,Environment.NewLine), Level.Error);
	}
	
	public static string GetLogPath() {
		return _logPath;
	}
	
	/// <summary>
	/// Null or empty messages are dropped; limited entries push out the oldest once more than five
	/// are queued.
	/// </summary>
	public static void AddLog(string msg, bool isLimitLogNum = true) {
		if (!string.IsNullOrEmpty(msg)) {
			string outMsg = string.Format("Time {0} : {1}", DateTime.Now.ToString("yyyy MM dd HH mm ss"), msg);
			if (isLimitLogNum) {
				logQueue.Enqueue(outMsg);
				while (logQueue.Count > 5) {
					logQueue.Dequeue();
				}
			} else {
				logList.Add(outMsg);
			}
		}
	}
	
	/// <summary>
	/// All unlimited entries come before the queued ones, so the output is grouped by kind rather
	/// than merged by time.
	/// </summary>
	public static string GetLog() {
		List<string> allLogs = new List<string>();
		allLogs.AddRange(logList);
		allLogs.AddRange(logQueue);
		StringBuilder sbLog = new StringBuilder();
		foreach (string log in allLogs) {
			sbLog.AppendLine(log);
		}
		return sbLog.ToString();
	}
}
}
