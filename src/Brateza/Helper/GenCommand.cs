/*
 * Builds Unity command-line strings from a project path, batch flags, an optional log file and an
 * optional -executeMethod call. It also prepares Process objects that run them, either directly or
 * through cmd.exe.
 */
using System.Diagnostics;

namespace Brateza.Helper
{
    public static class GenCommand
    {

        public static string CombineCommand(string unityPath, string projectPath, string functionName = null, string functionArgs = null, string basicArgs = " -batchmode -nographics ", string logPath = null)
        {
            string strLogPath = logPath == null ? string.Empty : " -logFile \"" + logPath + "\" ";

            // The closing quote here pairs with the extra leading quote below, so everything up to
            // the method name sits inside one outer pair; functionArgs lands after it with no
            // separator, so it needs its own leading space.
            string funcCommand = (functionName == null) ? "\"" : ((functionArgs == null) ? " -executeMethod " + functionName + "\"" : " -executeMethod " + functionName + "\"" + functionArgs);

            // Example: unityPath U, projectPath P, functionName F, functionArgs " x" and the
            // defaults give ""U"  -batchmode -nographics  -projectPath P -executeMethod F" x;
            // projectPath is inserted unquoted.
            return "\"\"" + unityPath + "\" " + basicArgs + " -projectPath " + projectPath + strLogPath + funcCommand;
        }

        public static string GetCommand(string projectPath, string functionName = null, string functionArgs = null, string basicArgs = " -batchmode -nographics ", string logPath = null)
        {
            string strLogPath = logPath == null ? string.Empty : " -logFile " + logPath;
            string funcCommand = (functionName == null) ? string.Empty : ((functionArgs == null) ? " -executeMethod " + functionName : " -executeMethod " + functionName + " " + functionArgs);
            // Returns arguments only, with no executable, for StartUnityProcess; basicArgs
            // supplies the space after projectPath, e.g. "-projectPath P -batchmode -nographics
            // -executeMethod F a".
            return string.Format("-projectPath {0}{1}{2}{3}", projectPath, basicArgs, strLogPath, funcCommand);
        }

        public static string CommandOutToFile(string unityPath, string projectPath, string functionName = null, string basicArgs = " -batchmode -nographics ", string logPath = null, string functionArgs = null)
        {
            string strLogPath = logPath == null ? string.Empty : " -logFile \"" + logPath + "\" ";
            string funcCommand = (functionName == null) ? string.Empty : " -executeMethod " + functionName;

            // Unlike CombineCommand, only unityPath is quoted and functionArgs is appended with no
            // separator; a null functionArgs concatenates as nothing.
            return "\"" + unityPath + "\" " + basicArgs + " -projectPath " + projectPath + strLogPath + funcCommand + functionArgs;
        }

        /// <summary>
        /// Only creates and configures the process; the caller must call Start and, since stdin and
        /// stdout are redirected, read them itself.
        /// </summary>
        public static Process StartUnityProcess(string appPath, string unityCommand)
        {
            Process gensProcess = new Process();
            gensProcess.StartInfo.FileName = appPath;
            gensProcess.StartInfo.Arguments = unityCommand;
            gensProcess.StartInfo.UseShellExecute = false;
            gensProcess.StartInfo.RedirectStandardInput = true;
            gensProcess.StartInfo.RedirectStandardOutput = true;
            gensProcess.StartInfo.CreateNoWindow = true;

            return gensProcess;
        }

        public static Process StartUnityProcessUnityLink(string unityCommand)
        {
            Process gensProcess = new Process();
            gensProcess.StartInfo.FileName = "cmd.exe";
            // /C makes cmd.exe run the given command string, such as CombineCommand's output, and
            // then exit.
            gensProcess.StartInfo.Arguments = "/C " + unityCommand;
            gensProcess.StartInfo.UseShellExecute = false;
            gensProcess.StartInfo.RedirectStandardInput = true;
            gensProcess.StartInfo.RedirectStandardOutput = true;
            gensProcess.StartInfo.CreateNoWindow = true;

            return gensProcess;
        }
    }
}
