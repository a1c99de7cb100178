/*
 * Sets up two named log4net loggers from "log.config", with hot reload, and wraps them in static
 * helpers. The helpers log errors and info to the main log and commands to a separate log. The
 * application-data path is exported as an environment variable before configuration, so
 * Paths.APPLICATIONDATA_DIR must be set before Log is first used. SendLogsViaMail zips the text
 * logs, sends them as a mail attachment, and then removes the zip.
 */
using System;
using log4net;
using log4net.Config;
using System.Net.Mail;
using System.Net;
using System.IO;

namespace Daltalix.Common
{
    public class Log
    {
        public readonly static log4net.ILog log;
        public readonly static log4net.ILog gpiblog;

        static Log()
        {
            log = LogManager.GetLogger("MainLogger");
            gpiblog = LogManager.GetLogger("GPIBLogger");

			// This is set before ConfigureAndWatch, so a log4net pattern in log.config that refers
			// to this variable sees the value.
			Environment.SetEnvironmentVariable("DALTALIXAPPDATADIR", Paths.APPLICATIONDATA_DIR);
            
			//create logger from configuration xml file and enable hot loading
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo("log.config")); 
        }

        /// <summary>
        /// wrapper for error log output
        /// </summary>
        /// <param name="errMsg"></param>
        public static void Error(string errMsg)
        {
            log.Error(errMsg);
        }


        /// <summary>
        /// wrapper for error log output
        /// </summary>
        /// <param name="errMsg"></param>
        public static void Error(string errMsg, Exception e)
        {
            log.Error(errMsg, e);
        }

        /// <summary>
        /// wrapper for info log output
        /// </summary>
        /// <param name="errMsg"></param>
        public static void Info(string errMsg)
        {
            log.Info(errMsg);
        }

        /// <summary>
        /// Commands go to the separate GPIBLogger at info level, so they can be routed apart from
        /// the main log.
        /// </summary>
        public static void GPIBCommand(string cmd)
        {
            gpiblog.Info(cmd);
        }

        public static void SendLogsViaMail(string customerId)
        {
            string smtpServer = "";
            string emailAccount = "";
            string emailServer = smtpServer;
            string emailPassword = "<SMTP_PASSWORD>";
            string senderEmail = "";
            string subject = "Daltalix Log from " + customerId;
            string body = "";
            // This path is relative to the current working directory, and the zip is created there
            // too.
            string folderPath = "./Logs";
            string filesPattern = "*.txt";
            string zipName = "Logs.zip";

            MailMessage message = new MailMessage();
            message.From = new MailAddress(emailAccount);
            message.To.Add(senderEmail);
            message.Subject = subject;
            message.Body = body;

            //Creates a zip file of the log files in the given folder
            Zip.ZipFiles(folderPath, filesPattern, zipName);

            // The Attachment opens the zip file and keeps it open until its stream is closed
            // below.
            message.Attachments.Add(new Attachment(zipName));

            SmtpClient smtp = new SmtpClient(smtpServer);
            smtp.Credentials = new NetworkCredential(emailAccount, emailPassword);
            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
            Console.WriteLine("sending");
            try
            {
                // A send failure is only written to the console, so the zip is still closed and
                // deleted afterwards.
                smtp.Send(message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            Console.WriteLine("sent");
            foreach (Attachment attachment in message.Attachments)
            {
                // The attachment streams must be closed first, or the open file handle would make
                // File.Delete fail.
                attachment.ContentStream.Close();
            }
            File.Delete(zipName);
        }
    }
}
