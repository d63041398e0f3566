using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace SmartCardPluginStarter
{
	class Program
	{
		private static void Main(string[] args)
		{
			string XSCPServer = "";
			string XSCPCookie = "";
			string XSCPSessionId = "";
			string XSCPServlet = "";

			
			string XSCPEnableLog="";

			string XSCPLogPath = "XSCPLogPath=";


			string JarName = "XSCP.jar";

			string xscp_url_prefix = "xscpsmartcard://";
			string url_prefix = "smartcard://";
			try
			{
				string encodeInfo;
				if (args[0].IndexOf(xscp_url_prefix) != -1)
				{
					encodeInfo = args[0].Remove(0,args[0].IndexOf(xscp_url_prefix) + xscp_url_prefix.Length);
				}
				else if (args[0].IndexOf(url_prefix) != -1)
				{
					encodeInfo = args[0].Remove(0, 
					args[0].IndexOf(url_prefix) + url_prefix.Length);
				}
				else
				{
					return;
				}
					
				// Each pair is kept whole, key included, e.g. "XSCPServer=host", and passed to the
				// jar in that form. A repeated key leaves the last match; a cookie of null is skipped.
				foreach (string value in encodeInfo.Split(new char[] { '&' }))
				{
					if (value.Contains("XSCPServer="))
					{
						XSCPServer = value;
					}

					if (value.Contains("XSCPCookie=") && !value.Equals("XSCPCookie=null"))
					{
						XSCPCookie = value;
					}

					if (value.Contains("XSCPSessionId="))
					{
						XSCPSessionId = value;
					}

					if (value.Contains("XSCPServlet="))
					{
						XSCPServlet = value;
					}

					if (value.Contains("XSCPEnableLog="))
					{
						XSCPEnableLog = value;
					}

				
				}
				ProcessStartInfo startInfo=null;
				//Get Executing  Directory Path.
				string assemblyDirectoryPath = Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString();
				// XSCPEnableLog holds the whole pair, so this checks for the text
				// "XSCPEnableLog=true" within it.
				if (XSCPEnableLog.Contains("XSCPEnableLog=true"))
				{
					// The log argument becomes "XSCPLogPath=" followed by the executable's
					// directory.
					XSCPLogPath +=assemblyDirectoryPath;
						startInfo = new System.Diagnostics.ProcessStartInfo(Path.Combine(assemblyDirectoryPath, @"CurrentJRE\bin\java.exe"),
						" -jar \"" + Path.Combine(assemblyDirectoryPath, JarName) + "\" " + QuoteArgument(XSCPEnableLog) + " " + QuoteArgument(XSCPLogPath) +
						" " + QuoteArgument(XSCPServer) + " "
						+ QuoteArgument(XSCPCookie)
						+ " " + QuoteArgument(XSCPSessionId)
						+ " " + QuoteArgument(XSCPServlet));
					startInfo.CreateNoWindow = false;
				}
				else
				{
					startInfo = new System.Diagnostics.ProcessStartInfo(Path.Combine(assemblyDirectoryPath, @"CurrentJRE\bin\javaw.exe"),
						" -jar \"" + Path.Combine(assemblyDirectoryPath, JarName) + "\" " + QuoteArgument(XSCPServer) + " "
						+ QuoteArgument(XSCPCookie)
						+ " " + QuoteArgument(XSCPSessionId)
						+ " " + QuoteArgument(XSCPServlet));
					startInfo.CreateNoWindow = true;
				}

				// CreateNoWindow only takes effect when UseShellExecute is false.
				startInfo.UseShellExecute = false;
				Process.Start(startInfo);
				
			}
			catch (System.Exception ec)
			{
				// The exception is only traced; the process exits without starting the jar.
				Trace.TraceInformation(ec.Message);

			}
		}

		/// <summary>
		/// Wraps a value in double quotes so it reaches the program as one argument. Backslashes
		/// are doubled only before a quote or the closing quote, e.g. a\"b becomes "a\\\"b" and a\
		/// becomes "a\\". Null or empty is returned unchanged, so an absent pair adds nothing
		/// beyond its separating space.
		/// </summary>
		private static string QuoteArgument(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			StringBuilder quoted = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char ch in value)
			{
				if (ch == '\\')
				{
					backslashes++;
					continue;
				}

				if (ch == '"')
				{
					quoted.Append('\\', backslashes * 2 + 1);
					quoted.Append('"');
				}
				else
				{
					quoted.Append('\\', backslashes);
					quoted.Append(ch);
				}
				backslashes = 0;
			}
			// Trailing backslashes are doubled so the closing quote is not escaped.
			quoted.Append('\\', backslashes * 2);
			quoted.Append('"');
			return quoted.ToString();
		}
	}
}
