/*
 * Startup is the entry point and runs three steps in order, showing a message box and going no
 * further when one fails: a check on the install folder's name (isPrivaLioFolder), a check that
 * 32bit.dll and 64bit.dll both exist (isHaveFile), and a reflective load of StartupUG.dll
 * (Startup_external). Startup_external loads that assembly from the DLL subfolder, runs its module
 * constructor and calls its StartupPP method, switching the process's current directory for the
 * duration. Every path through Startup returns 0, so results reach the user only through message
 * boxes.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace startupFace
{
    public class Program
    {
        /// <summary>
        /// 启动
        /// </summary>
        public static bool Startup_external()
        {

            // The current directory is process-wide, so it is saved here and put back in the
            // finally block, but only if that folder still exists.
            string oldCd = System.Environment.CurrentDirectory;

            try
            {
                String directoryPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                String dllFolder = System.IO.Path.Combine(directoryPath, "DLL");

                // While the assembly loads and its entry method runs, relative paths resolve
                // against the DLL folder.
                System.Environment.CurrentDirectory = dllFolder;

                System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFile(System.IO.Path.Combine(dllFolder, "StartupUG.dll"));


                // Runs the loaded module's initializer before any of its types are touched.
                System.Runtime.CompilerServices.RuntimeHelpers.RunModuleConstructor(assembly.ManifestModule.ModuleHandle);

                // The handler is added again on every call that gets this far, so repeated calls
                // stack handlers.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                // The entry method is found by reflection and called with no instance and no
                // arguments.
                return (Boolean)assembly.GetType("StartupUG.Program").GetMethod("StartupPP").Invoke(null, null);
            }
            catch (Exception)
            {
                // A missing type or method, an exception thrown by StartupPP, or a non-Boolean
                // return value all end up here as false.
                return false;
            }
            finally
            {
                if (System.IO.Directory.Exists(oldCd))
                {
                    System.Environment.CurrentDirectory = oldCd;
                }
            }

        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Shows the exception text and whether the runtime is about to terminate.
            MessageBox.Show("Error" + e.ExceptionObject + " ,Terimin " + e.IsTerminating + " ");
        }

        /// <summary>
        /// Returns true as soon as both DLLs are in the application base folder; otherwise it scans
        /// matching machine Path folders.
        /// </summary>
        public static bool isHaveFile()
        {
            Boolean result = false;

            try
            {
                // Appending String.Empty turns a null base path into an empty string, which
                // Directory.Exists rejects.
                String curFold = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + String.Empty;

                if (System.IO.Directory.Exists(curFold))
                {
                    String f1 = System.IO.Path.Combine(curFold, "32bit.dll");
                    String f2 = System.IO.Path.Combine(curFold, "64bit.dll");

                    // Both files must exist in the same folder; one of them alone does not count.
                    if (System.IO.File.Exists(f1) && System.IO.File.Exists(f2))
                    {
                        return true;
                    }
                }

                //尝试在环境变量中寻找几个可能性
                String[] folds = (Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Machine) + String.Empty)
                                                     .ToUpper()
                                                     .Split(new char[] { ';' })
                                                     .Where(item =>
                                                     {
                                                         return !String.IsNullOrEmpty(item);
                                                     })
                                                     .Select(item =>
                                                     {
                                                         // A trailing backslash is trimmed so the suffix test
                                                         // still matches. For example, "C:\A\PRIVALIO\"
                                                         // becomes "C:\A\PRIVALIO".
                                                         return item.EndsWith(@"\") ? item.Substring(0, item.Length - 1) : item;
                                                     })
                                                     .Where(item =>
                                                     {
                                                         // Only machine-level Path entries whose last segment
                                                         // is privalio, in any case, are searched. The
                                                         // user-level Path is not read.
                                                         return !String.IsNullOrEmpty(item) && item.ToUpper().EndsWith((@"\PrivaLio").ToUpper());
                                                     })
                                                     .ToArray();

                // The loop does not stop at the first match, and once result is true no later
                // folder resets it.
                if (folds.Count() > 0)
                {
                    foreach (String fold in folds)
                    {
                        if (System.IO.Directory.Exists(fold))
                        {
                            String f1 = System.IO.Path.Combine(fold, "32bit.dll");
                            String f2 = System.IO.Path.Combine(fold, "64bit.dll");

                            if (System.IO.File.Exists(f1) && System.IO.File.Exists(f2))
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, such as being unable to read the environment variable, counts as
                // files missing.
                return false;
            }

            return result;
        }



        /// <summary>
        /// 安装目录的上两级目录是否名为yanxiu
        /// </summary>
        public static bool isPrivaLioFolder()
        {
            try
            {

                String curFold = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + String.Empty;

                if (!System.IO.Directory.Exists(curFold))
                {
                    return false;
                }

                // For a base directory C:\A\PrivaLio\x\bin, the parent is x and the grandparent is
                // PrivaLio, which passes.
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(curFold);

                if (di == null)
                {
                    return false;
                }
                System.IO.DirectoryInfo parent = di.Parent;
                // A base folder within two levels of a drive root has no grandparent and fails.
                if (parent == null)
                {
                    return false;
                }
                System.IO.DirectoryInfo grandparent = parent.Parent;
                if (grandparent == null)
                {
                    return false;
                }


                // Surrounding spaces are trimmed and case is ignored, so " privalio " matches.
                if (!String.IsNullOrEmpty(grandparent.Name) && (grandparent.Name + String.Empty).Trim().Equals("PrivaLio", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// 启动函数
        /// </summary>
        public static int Startup()
        {
            try
            {
                // The folder check runs before the file check, and the assembly is loaded only
                // after both pass.
                if (!isPrivaLioFolder())
                {
                    MessageBox.Show("燕秀软件安装目录名必须为yanxiu，请卸载后重新安装！");
                }
                else
                {

                    if (isHaveFile())
                    {
                        if (!startupFace.Program.Startup_external())
                        {
                            MessageBox.Show("UG模具外挂模块DLL\\StartupUG.dll启动失败,请用安装包重新安装,或卸载.");
                        }

                        // Returns 0 whether or not the load succeeded, so the caller cannot tell
                        // the two cases apart.
                        return 0;
                    }
                    else
                    {
                        MessageBox.Show("燕秀UG模具外挂文件缺失,请用安装包重新安装,或卸载.\r不处理将导致UG关闭时异常");
                    }

                }

            }
            catch (Exception e)
            {
                // Only the exception's message is shown, then 0 is returned as on every other
                // path.
                MessageBox.Show(e.Message);
            }

            return 0;
        }
    }
}
