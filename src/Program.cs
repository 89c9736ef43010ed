/*
 * Removes hosts-file entries that point dalratra.net at a loopback or null address, then prints
 * the outcome and waits. Main finds the system hosts file and stops early if the file or domain is
 * missing. Otherwise it writes back the filtered text, and after an access error it retries once
 * with the read-only attribute cleared.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
namespace fix_hosts
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.Title = "DalraTra hosts文件修复工具";
            Console.ForegroundColor = ConsoleColor.Green;

            // The System special folder is usually C:\Windows\System32, so this resolves to its
            // drivers\etc\hosts.
            string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System), "drivers\\etc\\hosts");
            string opResult = string.Empty;
            if (!File.Exists(path))
            {
                opResult = "hosts文件不存在。";
            }
            else
            {
                string hostsFileContent =File.ReadAllText(path);
                if (!hostsFileContent.Contains("dalratra.net"))
                {
                    opResult = "hosts没有屏蔽dalratra，无需修复。";
                }
                else
                {
                    hostsFileContent = Regex.Replace(hostsFileContent, @"(127|0\.0\.0\.0).*?dalratra.net", string.Empty).Trim();
                    try
                    {
                        File.WriteAllText(path, hostsFileContent);
                        opResult = "hosts修复完成。";
                    }
                    catch(Exception ex)
                    {
                        // A read-only hosts file fails the write with UnauthorizedAccessException,
                        // which is the only error that gets a second attempt.
                        if(ex is UnauthorizedAccessException)
                        {
                            try
                            {
                                FileAttributes attributes = File.GetAttributes(path);
                                if((attributes & FileAttributes.ReadOnly)==FileAttributes.ReadOnly)
                                {
                                    File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
                                }
                                File.WriteAllText(path, hostsFileContent);
                                // Reapplies the saved attributes, so a read-only flag cleared
                                // above is set again after the write.
                                File.SetAttributes(path, attributes);
                                opResult = "hosts修复完成。";
                            }
                            catch(Exception ex2)
                            {
                                opResult = "hosts修复失败，信息：" + ex2.Message;
                            }
                        }
                        else
                        {
                            opResult = "hosts修复失败，信息：" + ex.Message;
                        }
                    }
                }
            }
            opResult += "\r\n按任意键关闭...";
            Console.WriteLine(opResult);
            // Keeps the console window open until Enter is pressed.
            Console.ReadLine();
        }
    }
}
