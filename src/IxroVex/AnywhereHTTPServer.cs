/*
 * Serves local files over HTTP to clients that ask for them by numeric file id and share id.
 * GetLocalHTTPServer tries the configured ports until an HttpListener can start on a wildcard
 * prefix. It keeps that port and address and builds a URL from the host's first IPv4 address.
 * Start must be called after it, because Start opens a new listener on the kept address and
 * returns false while no port was found. One background thread then takes requests one at a time,
 * asks the share wrapper to confirm each transfer, and streams the file or sends an empty body.
 * Stop sets the stop flag and shuts the listener down, so the blocked accept call returns.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Threading;
using System.Security;
using System.Net;
using System.IO;
using BelsaTra.Utils;

namespace IxroVex
{
    public class AnywhereHTTPServer
    {
        private HttpListener mListener;
        private List<string> mPorts;
        private string mAddress;
        private string mURL;
        private bool mStop;
        private Thread mThread;
        private string mPort;
        private ITormeraShareWrapper mTormeraShareWrapper;

        public AnywhereHTTPServer(List<string> ports, ITormeraShareWrapper TormeraShareWrapper)
        {
            mPorts = ports;
            mPort = "0";
            mURL = "";
            mTormeraShareWrapper = TormeraShareWrapper;
            mListener = null;
            mStop = false;
        }

        public String GetLocalHTTPServer()
        {
            // The probe runs only while no URL exists. A found URL is cached, but if every port
            // failed, each later call probes all ports again.
            if (mURL.Length == 0)
            {
                foreach (String port in mPorts)
                {
                    try
                    {
                        mAddress = "http://+:" + port + "/";
                        mListener = new HttpListener();
                        mListener.Prefixes.Add(mAddress);
                        // Starting and at once stopping only checks that the prefix can be bound;
                        // the listener that serves requests is created later, in Start.
                        mListener.Start();
                        mListener.Stop();
                        // When every port fails, mPort keeps its initial "0" and mAddress keeps
                        // the last address tried.
                        mPort = port;
                        break;
                    }
                    catch (Exception)   // mono reports a port in use as SocketException
                    {
                        Logger.Instance().WriteLog(LogLevels.cLogDebug, String.Format("AnywhereHTTPServer failed to start for {0}", mAddress));
                    }
                }

                mURL = GetUrl();
            }
            return mURL;
        }

        public string GetUrl()
        {
            // A one-character port string, such as the initial "0", counts as no port found and
            // gives an empty URL.
            if (mPort.Length > 1)
            {
                System.Net.IPHostEntry ipHostInfo;
                String hostName;
                String myIP = "";
                hostName = System.Net.Dns.GetHostName();
                ipHostInfo = System.Net.Dns.GetHostEntry(hostName);
                foreach (System.Net.IPAddress ipaddress in ipHostInfo.AddressList)
                {
                    if (ipaddress.AddressFamily.ToString() == "InterNetwork")
                    {
                        myIP = ipaddress.ToString();
                        break;
                    }
                }
                return "http://" + myIP + ":" + mPort + "/";
            }
            else
            {
                return "";
            }
        }

        public Boolean Start()
        {
            mStop = false;
            // Same test as in GetUrl: without a port found by GetLocalHTTPServer, nothing is
            // started.
            if (mPort.Length > 1)
            {
                try
                {
                    mListener = new HttpListener();
                    mListener.Prefixes.Add(mAddress);
                    mListener.Start();

                    mThread = new Thread(new ThreadStart(ThreadRun));
                    mThread.Start();
                    return true;
                }
                catch (Exception)   // mono reports a port in use as SocketException
                {
                    Logger.Instance().WriteLog(LogLevels.cLogDebug, String.Format("AnywhereHTTPServer failed to start for {0}", mAddress));
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public void Stop()
        {
            // The flag is set before the listener is closed. Closing makes the pending GetContext
            // throw, the catch continues the loop, and the loop test then sees the flag and ends.
            mStop = true;

            if (mListener != null)
            {
                mListener.Stop();
                mListener.Close();
                mListener.Abort();
            }
        }

        private void ThreadRun()
        {
            while (!mStop)
            {
                HttpListenerContext context = null;

                try
                {
                    // GetContext blocks until a request arrives. Requests are handled in turn on
                    // this one thread, so a long file transfer delays the next request.
                    context = mListener.GetContext();
                }
                catch (System.Net.HttpListenerException exHttpListenerExc)
                {
                    Logger.Instance().WriteLog(LogLevels.cLogDebug, exHttpListenerExc.Message);
                    // After a failure the thread pauses 100 ms before trying again, so a listener
                    // that keeps failing does not spin.
                    Thread.Sleep(100);
                    continue;
                }
                catch (Exception exc)
                {
                    Logger.Instance().WriteLog(LogLevels.cLogError, exc.Message);
                    Thread.Sleep(100);
                    continue;
                }

                HttpListenerRequest request = context.Request;
                if (request == null)
                {
                    continue;
                }

                NameValueCollection paramCollection = request.QueryString;
                String fileid = paramCollection.Get("fileid");
                String shareid = paramCollection.Get("shareid");
                // Only fileid and shareid are required; a missing connectionid is passed on as
                // null.
                String transferid = paramCollection.Get("connectionid");

                if (fileid == null || shareid == null)
                {
                    SendEmptyResponse(context);
                    continue;
                }

                // A request the share wrapper does not confirm gets the same empty response as a
                // malformed one.
                if (!mTormeraShareWrapper.WaitForTransferConfirmation(shareid, fileid, transferid))
                {
                    Logger.Instance().WriteLog(LogLevels.cLogError, String.Format("WaitForTransferConfirmation returned false for: shareid {0} fileid {1} transferid {2}", shareid, fileid, transferid));
                    SendEmptyResponse(context);
                    continue;
                }

                FileStream fileStreamToSend = GetFileStream(fileid);
                if (fileStreamToSend != null)
                {
                    // The transfer is marked active only while it is sent. SendFileAsResponse
                    // catches its own exceptions, so the closing false call is reached even when
                    // the client drops the connection.
                    mTormeraShareWrapper.RegisterFileTransfer(shareid, true);
                    SendFileAsResponse(context, fileStreamToSend);
                    mTormeraShareWrapper.RegisterFileTransfer(shareid, false);
                }
                else
                {
                    SendEmptyResponse(context);
                }
            }
        }

        private FileStream GetFileStream(String fileid)
        {
            FileStream fileStreamToSend = null;
            try
            {
                // fileid must be a decimal integer. Anything else throws here and, like an unknown
                // path or an unreadable file, is logged and gives null, which the caller answers
                // with an empty response.
                int trackId = Int32.Parse(fileid);
                // Get FilePath
                String filePath = mTormeraShareWrapper.GetFilePath(trackId);

                // Read Stream
                fileStreamToSend = File.OpenRead(filePath);
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.cLogError, ex.Message);
            }

            return fileStreamToSend;
        }

        private void SendFileAsResponse(HttpListenerContext context, FileStream fs)
        {
            Stream output = null;
            try
            {
                HttpListenerResponse response = context.Response;
                // The length is set before the output stream is fetched, because the headers go
                // out with the first write.
                response.ContentLength64 = fs.Length;
                output = response.OutputStream;

                byte[] buffer = new byte[32 * 1024];
                // Copies the file in 32 KB blocks until Read returns 0 at end of file; closing the
                // output stream then completes the response.
                while (true)
                {
                    int bytesRead = fs.Read(buffer, 0, buffer.Length);
                    if (bytesRead > 0)
                    {
                        output.Write(buffer, 0, bytesRead);
                    }
                    else
                    {
                        break;
                    }
                }
                output.Close();
            }
            catch (HttpListenerException httpExc)
            {
                // An HttpListenerException, such as a client closing the connection mid-transfer,
                // is logged only at debug level. The finally block closes the file in every case.
                Logger.Instance().WriteLog(LogLevels.cLogDebug, httpExc.Message);
            }
            catch (Exception exc)
            {
                Logger.Instance().WriteLog(LogLevels.cLogError, exc.Message);
            }
            finally
            {
                fs.Close();
            }
        }

        private void SendEmptyResponse(HttpListenerContext context)
        {
            try
            {
                HttpListenerResponse response = context.Response;
                // A zero length and a closed stream send the default status with no body.
                response.ContentLength64 = 0;
                Stream output = response.OutputStream;
                output.Close();
            }
            catch (HttpListenerException httpExc)
            {
                Logger.Instance().WriteLog(LogLevels.cLogDebug, httpExc.Message);
            }
            catch (Exception exc)
            {
                Logger.Instance().WriteLog(LogLevels.cLogError, exc.Message);
            }
        }
    }
}
