/*
 * Installs process-wide crash handling. addHandler reads the appSettings switches and, unless a
 * debugger is attached, hooks Windows Forms thread exceptions and AppDomain unhandled exceptions.
 * Each hooked path leads into GenericExceptionHandler. It formats the exception, with system
 * details, into the shared static _strException, and can write a screenshot and crash.log into the
 * base directory and pack them into crash.zip on the desktop. It then shows the
 * exception_unhandled dialog, deletes the zip, and restarts or kills the process. The static
 * fields are the state the dialog windows read, so they are filled before those windows open.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Documents;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Runtime;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

using ICSharpCode.SharpZipLib.Zip;

namespace exceptional
{
	public class handlers
	{
		/// <summary>
		/// Cached by ParentAssembly on first use; null means it has not been looked up yet.
		/// </summary>
		private static Assembly _ParentAssembly = null;
		public static bool _bScreenshot;
		public static bool _bDialog;
		public static bool _bKill;
		/// <summary>
		/// Loaded from config, but the crash dialog changes it while left Shift is held, so it is
		/// only read after the dialog closes.
		/// </summary>
		public static bool _bRestart;
		public static bool _bSaveInfo;
		public static bool _bZip = true;
		public static string _sMailTo;
		/// <summary>
		/// An empty value makes GenericExceptionHandler remove the support-ticket paragraph from
		/// the crash dialog.
		/// </summary>
		public static string _sTicketUrl = "";
		/// <summary>
		/// Full report text and exception type name, kept static so the dialog windows can read
		/// them after GenericExceptionHandler has filled them.
		/// </summary>
		public static string _strException;
		public static string _strExceptionType;
		/// <summary>
		/// Becomes true after the first report, so the system-info header appears at most once per
		/// process, and never again in the inner-exception recursion.
		/// </summary>
		private static bool _bHeader = false;

		public static void addHandler()
		{
			// Registered before anything else, so that assemblies embedded as resources, such as
			// the zip library, can be resolved whenever they are first needed.
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
			LoadSettings();
			// With a debugger attached, no crash handlers are hooked and exceptions reach the
			// debugger as usual; settings and the resolver are still set up.
			if (Debugger.IsAttached) return;
			ParentAssembly();
			
			// Removing each handler before adding it keeps a second call to addHandler from
			// registering it twice, which would report each crash twice.
			Application.ThreadException -= new System.Threading.ThreadExceptionEventHandler(ThreadExceptionHandler);
			Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(ThreadExceptionHandler);
			AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			GenericExceptionHandler((Exception)e.ExceptionObject);
		}

		private static void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			GenericExceptionHandler(e.Exception);
		}

		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			// Maps a requested assembly to an embedded resource name. For example,
			// 'ICSharpCode.SharpZipLib, Version=...' becomes
			// 'exceptional.ICSharpCode.SharpZipLib.dll'.
			string resourceName = "exceptional." + new AssemblyName(args.Name).Name + ".dll";

			using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
			{
				// Returning null tells the runtime that this resolver has no match, so the normal
				// load failure goes on.
				if (stream == null) return null;
				byte[] assemblyData = new byte[stream.Length];
				stream.Read(assemblyData, 0, assemblyData.Length);
				return Assembly.Load(assemblyData);
			}
		}

		private static void ThreadExceptionHandler(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			GenericExceptionHandler(e.Exception);
		}

		private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
		{
			Exception e = (Exception)args.ExceptionObject;
			GenericExceptionHandler(e);
		}

		private static void GenericExceptionHandler(Exception objException)
		{
			try
			{
				// If formatting itself throws, the report falls back to a one-line note so that
				// the rest of the crash handling still runs.
				_strException = ExceptionToString(objException);
				_strExceptionType = objException.GetType().FullName;
			}
			catch (Exception excdd)
			{
				_strException = String.Format("Error '{0}' while generating exception string", excdd.Message);
				_strExceptionType = "";
			}

			// Show error form
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			// Order matters here: the screenshot and log must be written before zipUp packs them
			// from the base directory.
			if (_bScreenshot) screenshot("screenshot.png");
			if (_bSaveInfo) saveInfo(AppDomain.CurrentDomain.BaseDirectory + "/crash.log");
			if (_bZip) zipUp();

			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

			if (_bDialog)
			{
				exception_unhandled _ev = new exception_unhandled();

				if (_sTicketUrl.Length > 0)
				{
					_ev.hTicket.NavigateUri = new Uri(_sTicketUrl);
				}
				else
				{				
					// The loop breaks right after Remove because changing Blocks while enumerating
					// it would throw.
					foreach (Block b in _ev.fDoc.Blocks)
					{
						if (b is Paragraph && b.Name == "pTicket")
						{
							_ev.fDoc.Blocks.Remove(b);
							break;
						}
					}
				}

				_ev.Window.Title = String.Format("Unexpected Error: {0}", _strExceptionType);
				// Blocks until the user closes the dialog; _bRestart may have been changed by the
				// Shift key while it was open.
				_ev.ShowDialog();
			}

			// The desktop zip is deleted only after the dialog closes, which leaves the user time
			// to attach it.
			if (_bZip) File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/crash.zip");
			// Restart is tried before Kill, so with both switches on a new instance is started and
			// then this process is ended.
			if (_bRestart) Application.Restart();
			if (_bKill) KillApp();
		}

		/// <summary>
		/// Packs screenshot.png and crash.log from the base directory, each only when its step is
		/// switched on and so has just written it. Both files go to the archive root.
		/// </summary>
		private static void zipUp()
		{
			// ZipFile.Create starts a new archive at the desktop path; the finally block closes it
			// even when adding a file throws.
			ZipFile zf = ZipFile.Create(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/crash.zip");

			try
			{
				zf.BeginUpdate();
				if (_bScreenshot) zf.Add(AppDomain.CurrentDomain.BaseDirectory + "/screenshot.png", "/screenshot.png");
				if (_bSaveInfo) zf.Add(AppDomain.CurrentDomain.BaseDirectory + "/crash.log", "/crash.log");
				
				zf.CommitUpdate();
			}
			finally
			{
				zf.Close();
			}
		}

		private static void saveInfo(string path)
		{
			// Writes the whole report, replacing any earlier crash.log at that path.
			File.WriteAllText(path, _strException);		
		}

		private static string ExceptionToString(Exception objException)
		{
			//Gets the entire stack trace with a little formatting
			StringBuilder sb = new StringBuilder();
			if (!_bHeader)
			{
				_bHeader = true;
				sb.Append(SysInfoString());
			}

			// Each field sits in its own try, so a property that throws puts its error message in
			// place of the value and the remaining fields are still written. Labels are padded to
			// 40 characters so the values line up.
			sb.Append("Exception Source:".PadRight(40));
			try
			{
				sb.Append(objException.Source);
			}
			catch (Exception excdd1)
			{
				sb.Append(excdd1.Message);
			}
			sb.Append(Environment.NewLine);
			sb.Append("Exception Type:".PadRight(40));
			try
			{
				sb.Append(objException.GetType().FullName);
			}
			catch (Exception excdd2)
			{
				sb.Append(excdd2.Message);
			}
			sb.Append(Environment.NewLine);
			sb.Append("Exception Message:".PadRight(40));
			try
			{
				sb.Append(objException.Message);
			}
			catch (Exception excdd3)
			{
				sb.Append(excdd3.Message);
			}
			sb.Append(Environment.NewLine);
			sb.Append("Exception Target Site:".PadRight(40));
			try
			{
				sb.Append(objException.TargetSite.Name);
			}
			catch (Exception excdd4)
			{
				sb.Append(excdd4.Message);
			}
			sb.Append(Environment.NewLine);

			try
			{
				sb.Append(EnhancedStackTrace(objException));
			}
			catch (Exception excdd5)
			{
				sb.Append(excdd5.Message);
			}
			// Inner exceptions are formatted by recursion and indented four spaces per nesting
			// level. For example, a second-level inner exception ends up indented eight spaces.
			if (objException.InnerException != null)
			{
				sb.Append(Environment.NewLine).Append("(Inner Exception)").Append(Environment.NewLine).Append(indent(ExceptionToString(objException.InnerException))).Append(Environment.NewLine).Append("(Outer Exception)").Append(Environment.NewLine);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Prefixes every input line with indentCount spaces and joins the lines with
		/// Environment.NewLine. TrimEnd with an empty array then removes trailing whitespace,
		/// including the final newline.
		/// </summary>
		private static string indent(string input, int indentCount = 4)
		{
			StringBuilder sb = new StringBuilder();
			string indent = new string(' ', indentCount);

			using (StringReader sr = new StringReader(input))
			{
				string currentLine = string.Empty;
				do
				{
					currentLine = sr.ReadLine();
					if (currentLine != null)
					{
						sb.Append(indent);
						sb.Append(currentLine);
						sb.Append(Environment.NewLine);
					}
				} while (currentLine != null);
			}

			return sb.ToString().TrimEnd(new char[]{});
		}

		public static void screenshot(string filename = "screenshot.png")
		{
			// Both corners start at the origin, so the box always includes the primary screen's
			// origin and topleft never becomes positive.
			Point _topleft = new Point(0, 0);
			Point _bottomright = new Point(0, 0);

			foreach (Screen s in System.Windows.Forms.Screen.AllScreens)
			{
				if (s.Bounds.X < _topleft.X) _topleft.X = s.Bounds.X;
				if (s.Bounds.Y < _topleft.Y) _topleft.Y = s.Bounds.Y;
				if (s.Bounds.X + s.Bounds.Width > _bottomright.X) _bottomright.X = s.Bounds.X + s.Bounds.Width;
				if (s.Bounds.Y + s.Bounds.Height > _bottomright.Y) _bottomright.Y = s.Bounds.Y + s.Bounds.Height;
			}

			// Because topleft is never positive, adding its absolute value gives the full span.
			// For example, a screen at X -1920 with width 1920 beside a primary screen spanning
			// 0..1920 gives a width of 1920 + 1920 = 3840, copied from X -1920.
			using (Bitmap bmp = new Bitmap(_bottomright.X + Math.Abs(_topleft.X), _bottomright.Y + Math.Abs(_topleft.Y)))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.CopyFromScreen(_topleft.X, _topleft.Y, 0, 0, new Size(_bottomright.X + Math.Abs(_topleft.X), _bottomright.Y + Math.Abs(_topleft.Y)));
				bmp.Save(AppDomain.CurrentDomain.BaseDirectory + "/" + filename, ImageFormat.Png);
			}
		}

		/// <summary>
		/// Reads the first 2048 bytes of the entry assembly's file. It takes the 32-bit value at
		/// offset 60 as the PE header position, then reads the 32-bit seconds-since-1970 count 8
		/// bytes past it.
		/// </summary>
		private static DateTime RetrieveLinkerTimestamp()
		{
			//Reads out the assembly linker timestamp, handy for
			//getting release time.
			string filePath = System.Reflection.Assembly.GetEntryAssembly().Location;
			const int c_PeHeaderOffset = 60;
			const int c_LinkerTimestampOffset = 8;
			byte[] b = new byte[2048];
			System.IO.Stream s = null;

			try
			{
				s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				s.Read(b, 0, 2048);
			}
			finally
			{
				if (s != null)
				{
					s.Close();
				}
			}

			int i = System.BitConverter.ToInt32(b, c_PeHeaderOffset);
			int secondsSince1970 = System.BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
			DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
			dt = dt.AddSeconds(secondsSince1970);
			// Adds the local UTC offset so that the returned value is in local time.
			dt = dt.Add(TimeZone.CurrentTimeZone.GetUtcOffset(dt));
			return dt;
		}

		/// <summary>
		/// Builds a name-to-value map from the entry assembly's attributes, plus its code base,
		/// build date, version and full name.
		/// </summary>
		public static System.Collections.Specialized.StringDictionary getAssemblyAttribs()
		{
			//Returns assembly attributes from AssemblyInfo.cs
			System.Collections.Specialized.StringDictionary output = new System.Collections.Specialized.StringDictionary();

			// Get the current assembly
			Assembly asm = Assembly.GetEntryAssembly();

			// Get custom attributes for the assembly
			Object[] arrObject = asm.GetCustomAttributes(false);
			// Loop through results
			string strAttribName;
			string strValue;
			foreach (Attribute attrib in arrObject)
			{			
				strAttribName = attrib.GetType().ToString();
				strValue = "";

				switch (strAttribName)
				{
					case "System.Reflection.AssemblyTrademarkAttribute":
						strAttribName = "Trademark";
						strValue = ((System.Reflection.AssemblyTrademarkAttribute)attrib).Trademark.ToString();
						break;
					case "System.Reflection.AssemblyProductAttribute":
						strAttribName = "Product";
						strValue = ((System.Reflection.AssemblyProductAttribute)attrib).Product.ToString();
						break;
					case "System.Reflection.AssemblyCopyrightAttribute":
						strAttribName = "Copyright";
						strValue = ((System.Reflection.AssemblyCopyrightAttribute)attrib).Copyright.ToString();
						break;
					case "System.Reflection.AssemblyCompanyAttribute":
						strAttribName = "Company";
						strValue = ((System.Reflection.AssemblyCompanyAttribute)attrib).Company.ToString();
						break;
					case "System.Reflection.AssemblyTitleAttribute":
						strAttribName = "Title";
						strValue = ((System.Reflection.AssemblyTitleAttribute)attrib).Title.ToString();
						break;
					case "System.Reflection.AssemblyDescriptionAttribute":
						strAttribName = "Description";
						strValue = ((System.Reflection.AssemblyDescriptionAttribute)attrib).Description.ToString();
						break;				
				}

				// Only the six listed attribute types yield a value; others keep an empty value
				// and are skipped. When a name appears more than once, the first value wins.
				if ((strValue != "") && string.IsNullOrEmpty(output[strAttribName]))
				{
					output[strAttribName] = strValue;
				}
			}

			output["CodeBase"] = asm.CodeBase.Replace("file:///", "");
			output["BuildDate"] = RetrieveLinkerTimestamp().ToString();
			output["Version"] = asm.GetName().Version.ToString();
			output["FullName"] = asm.FullName;

			return output;
		}

		/// <summary>
		/// Each value sits in its own try, so one failed lookup writes its error message instead of
		/// ending the report.
		/// </summary>
		public static string SysInfoString(bool includeStackTrace = false)
		{
			//Get basic version and env info for output
			StringBuilder sb = new StringBuilder();

			//Date and time
			sb.Append("Date and Time:".PadRight(40));
			sb.Append(DateTime.Now);
			sb.Append(Environment.NewLine);
			//Machine and login
			sb.Append("Machine Name:".PadRight(40));
			try
			{
				sb.Append(Environment.MachineName);
			}
			catch (Exception ex1)
			{
				sb.Append(ex1.Message);
			}
			sb.Append(Environment.NewLine);
			sb.Append("IP Address:".PadRight(40));
			try
			{
				sb.Append(GetCurrentIP());
			}
			catch (Exception ex1)
			{
				sb.Append(ex1.Message);
			}
			sb.Append(Environment.NewLine);
			sb.Append("Current User:".PadRight(40));
			//Identity.Name can throw a FileLoadException so hook it
			sb.Append(UserIdentity());
			sb.Append(Environment.NewLine);

			// Line break
			sb.Append("-------------------------------------------------------------------------------------------------------").Append(Environment.NewLine);

			//Application domain
			sb.Append("Application Domain:".PadRight(40));
			try
			{
				sb.Append(AppDomain.CurrentDomain.FriendlyName);
			}
			catch (Exception ex1)
			{
				sb.Append(ex1.Message);
			}
			sb.Append(Environment.NewLine);

			//Assembly properties
			sb.Append("Assembly Codebase:".PadRight(40));
			try
			{
				sb.Append(ParentAssembly().CodeBase.Replace("file:///", ""));
			}
			catch (Exception ex1)
			{
				sb.Append(ex1.Message);
			}
			sb.Append(Environment.NewLine);
			sb.Append("Assembly Full Name:".PadRight(40));
			try
			{
				sb.Append(ParentAssembly().FullName);
			}
			catch (Exception ex1)
			{
				sb.Append(ex1.Message);
			}
			sb.Append(Environment.NewLine);
			sb.Append("Assembly Version:".PadRight(40));
			try
			{
				sb.Append(ParentAssembly().GetName().Version);
			}
			catch (Exception ex1)
			{
				sb.Append(ex1.Message);
			}
			sb.Append(Environment.NewLine);
			sb.Append("Assembly Build Date:".PadRight(40));
			try
			{
				sb.Append(AssemblyBuildDate(ParentAssembly(), false));
			}
			catch (Exception ex1)
			{
				sb.Append(ex1.Message);
			}
			sb.Append(Environment.NewLine);
			// The optional trace is of the current call stack, skipping frames of classes whose
			// name contains 'handlers'.
			if (includeStackTrace) sb.Append(EnhancedStackTrace());
			return sb.ToString();
		}

		/// <summary>
		/// Resolves this host's name and joins every returned address with ', '. The flag is true
		/// only before the first address, and an empty address list gives an empty string.
		/// </summary>
		private static string GetCurrentIP()
		{
			//Get Current IP

			StringBuilder sb = new StringBuilder();
			bool bNeedComma = true;

			foreach (var address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
			{
				if (bNeedComma)
				{
					bNeedComma = false;
					sb.Append(address.ToString());
				}
				else
				{
					sb.Append(", ").Append(address.ToString());
				}
			}

			return sb.ToString();
		}

		private static string CurrentWindowsIdentity()
		{
				String strOut;
				try
				{
					strOut = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
				}
				catch (Exception)
				{
					strOut = "";
				}

				return strOut;
		}

		private static string CurrentEnvironmentIdentity()
		{
				String strOut;
				try
				{
					strOut = Environment.UserDomainName + "\\" + Environment.UserName;
				}
				catch (Exception)
				{
					strOut = "";
				}

				return strOut;
		}

		private static string UserIdentity()
		{
			String strOut = CurrentWindowsIdentity();
			if (strOut == "") strOut = CurrentEnvironmentIdentity();
			
			return strOut;
		}

		/// <summary>
		/// Caches the result on the first call; when there is no entry assembly, it uses
		/// GetCallingAssembly instead.
		/// </summary>
		private static Assembly ParentAssembly()
		{
			if (_ParentAssembly == null)
			{
				if (Assembly.GetEntryAssembly() == null)
				{
					_ParentAssembly = Assembly.GetCallingAssembly();
				}
				else
				{
					_ParentAssembly = Assembly.GetEntryAssembly();
				}
			}
			return _ParentAssembly;
		}

		/// <summary>
		/// Derives a date from the version: Build counts days after the parsed base date and
		/// Revision counts two-second steps. For example, Build 800 and Revision 1800 give 800 days
		/// plus 3600 seconds.
		/// </summary>
		private static DateTime AssemblyBuildDate(Assembly _assembly, bool forceFileDate = false)
		{
			Version version = _assembly.GetName().Version;
			DateTime output;
			if (forceFileDate)
			{
				return AssemblyFileTime(_assembly);
			}
			else
			{
				DateTime dt = System.Convert.ToDateTime("01/01/2000");
				DateTime t = dt.AddDays(version.Build);
				output = t.AddSeconds(version.Revision * 2);

				// One hour is added while the current date is in daylight saving time.
				if (TimeZone.IsDaylightSavingTime(DateTime.Now, TimeZone.CurrentTimeZone.GetDaylightChanges(DateTime.Now.Year)))
				{
					output = output.AddHours(1);
				}
				// The file's last write time replaces the result when the result lies in the
				// future, when Build is under 730, or when Revision is zero.
				if (output > DateTime.Now | version.Build < 730 | version.Revision == 0)
				{
					output = AssemblyFileTime(_assembly);
				}
			}
			return output;
		}

		private static DateTime AssemblyFileTime(Assembly _assembly)
		{
			try
			{
				return (System.IO.File.GetLastWriteTime(_assembly.Location));
			}
			catch (Exception)
			{
				// A file time that cannot be read gives DateTime.MaxValue instead of an exception.
				return DateTime.MaxValue;
			}
		}

		/// <summary>
		/// Lists each frame between two marker lines, skipping those whose declaring type name
		/// contains strSkipClassName; an empty name skips none.
		/// </summary>
		private static string EnhancedStackTrace(StackTrace objStackTrace, string strSkipClassName = "")
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("---- Stack Trace ----").Append(Environment.NewLine);

			int i = 0;
			while (i < objStackTrace.FrameCount)
			{
				StackFrame sf = objStackTrace.GetFrame(i);
				MemberInfo method = sf.GetMethod();
				if (!(strSkipClassName.Length > 0 && method.DeclaringType.Name.Contains(strSkipClassName)))
				{
					sb.Append(StackFrameToString(sf));
				}

				i = i + 1;
			}

			sb.Append("---------------------");
			return sb.ToString().Trim();
		}

		private static string EnhancedStackTrace(Exception objException)
		{
			//Overload method to perform EST from Exception directly

			StackTrace objStackTrace = new StackTrace(objException, true);
			return EnhancedStackTrace(objStackTrace);
		}

		private static string EnhancedStackTrace()
		{
			//Overload method to perform EST from the current call stack

			StackTrace objStackTrace = new StackTrace(true);
			return EnhancedStackTrace(objStackTrace, "handlers");
		}

		/// <summary>
		/// Writes two lines per frame: first Namespace.Type.Method(Type name, ...), then the source
		/// position.
		/// </summary>
		private static string StackFrameToString(StackFrame sf)
		{
			StringBuilder sb = new StringBuilder();

			//Get method information
			MemberInfo method = sf.GetMethod();
			sb.Append("   ").Append(method.DeclaringType.Namespace).Append(".");
			sb.Append(method.DeclaringType.Name).Append(".");
			sb.Append(method.Name);

			//Get method param info
			sb.Append("(");
			int j = 0;
			ParameterInfo[] objParams = sf.GetMethod().GetParameters();
			foreach (ParameterInfo param in objParams)
			{
				j = j + 1;
				if (j > 1)
				{
					sb.Append(", ");
				}
				sb.Append(param.ParameterType.Name).Append(" ").Append(param.Name);
			}
			sb.Append(")").Append(Environment.NewLine);

			//Source information
			sb.Append("       ");

			// With no source file, it writes the assembly file name and the native offset, padded
			// to five digits.
			if (sf.GetFileName() == null || sf.GetFileName().Length == 0)
			{
				//No source available...guess it's not PDB/Debug build
				sb.Append(System.IO.Path.GetFileName(ParentAssembly().CodeBase));
				sb.Append(": N ").Append(String.Format("{0:#00000}", sf.GetNativeOffset()));
			}
			else
			{
				sb.Append(System.IO.Path.GetFileName(sf.GetFileName()));
				sb.Append(": line ").Append(String.Format("{0:#0000}", sf.GetFileLineNumber()));
				sb.Append(", col ").Append(String.Format("{0:#00}", sf.GetFileColumnNumber()));
				if (sf.GetILOffset() != -1)
				{
					sb.Append(", IL ").Append(String.Format("{0:#0000}", sf.GetILOffset()));
				}
			}
			sb.Append(Environment.NewLine);
			return sb.ToString();
		}

		private static void KillApp()
		{
			// Ends the process at once without further cleanup, which is why it is the last step
			// in GenericExceptionHandler.
			Process.GetCurrentProcess().Kill();		
		}

		/// <summary>
		/// Each switch is an appSettings key under 'exceptional/'. A missing key gives true for the
		/// flags and an empty string for the text values.
		/// </summary>
		private static void LoadSettings()
		{
			_bScreenshot = getBool("exceptional/screenshot", true);
			_bDialog = getBool("exceptional/dialog", true);
			_bKill = getBool("exceptional/kill", true);
			_bRestart = getBool("exceptional/restart", true);
			_sMailTo = getString("exceptional/mailto");
			_sTicketUrl = getString("exceptional/ticketurl");
			_bSaveInfo = getBool("exceptional/saveinfo", true);
			_bZip = getBool("exceptional/zip", true);
		}

		private static bool getBool(string path, bool bDefault)
		{
			bool _b;

			try
			{
				// A missing key makes Get return null, so ToLower throws and the catch returns
				// bDefault. Any present value other than the five words below, compared in lower
				// case, gives false; for example, 'ON' gives true and 'no' gives false.
				String _s = ConfigurationManager.AppSettings.Get(path).ToLower();
				switch (_s)
				{
					case "yes":
					case "true":
					case "enabled":
					case "enable":
					case "on":
						_b = true;
						break;
					default:
						_b = false;
						break;
				}
			}
			catch
			{
				_b = bDefault;
			}

			return _b;
		}

		private static string getString(string path)
		{
			try
			{
				// A missing key throws on ToString, and the catch returns an empty string.
				return ConfigurationManager.AppSettings.Get(path).ToString();
			}
			catch
			{
				return "";
			}
		}

	}
}
