/*
 * Serves a small HTTP interface on one port from a background thread. StartListen accepts each
 * connection and reads a single request of up to 1024 bytes. It maps the path to a generator: the
 * menu, a proxy auto-config script, proxy information from the proxy's cache manager, or a
 * blocked-content page built from query parameters. It then writes a header and body and closes
 * the socket. Responses are ASCII, and any failure inside a request is swallowed.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Data;
using System.Windows.Forms;

namespace Kraken_Config {
	public class webserver {
		private TcpListener listener;
		private int port;
		private Thread thread;


		public webserver(int portNo) {
			port=portNo;
			
			try {
					// The listener binds all local interfaces; if the port cannot be bound, the
					// error is shown in a message box and no thread starts.
					listener=new TcpListener(port);
					listener.Start();
					thread=new Thread(new ThreadStart(StartListen));
					thread.Start();
				}
			catch (Exception e ) {
				MessageBox.Show("An Exception Occurred :"+e.ToString());
			}
			
			
		}

		/// <summary>
		/// Requests an abort of the listening thread, then stops the listener so that a blocked
		/// AcceptSocket call is released.
		/// </summary>
		public void shutdown() {
			if (thread != null)
				thread.Abort();
			listener.Stop();

		}

		public void StartListen() {
			
			int iStartPos = 0;
			// The loop condition checks the thread's state for a pending abort before waiting for
			// each connection.
			while ((System.Threading.ThreadState.AbortRequested & System.Threading.Thread.CurrentThread.ThreadState)==0) {
				Socket mySocket=listener.AcceptSocket();
				// A request that fails ends only its own connection; the thread goes on listening.
				try {
				if (mySocket.Connected) {
					Byte[] bReceive=new Byte[1024];
					int i=mySocket.Receive(bReceive,bReceive.Length,0);
					// The whole buffer is decoded, so the text past the received bytes is NUL
					// characters; parsing below only uses the request line.
					string sBuffer=Encoding.ASCII.GetString(bReceive);

					// The request line is split at the first "HTTP" after index 0: for "GET
					// /info.krak HTTP/1.1" the version is the eight characters "HTTP/1.1" and the
					// request is "GET /info.krak", without the space before the version.
					iStartPos= sBuffer.IndexOf("HTTP",1);
					string sHttpVersion=sBuffer.Substring(iStartPos,8);

					string sRequest=sBuffer.Substring(0,iStartPos-1);

					sRequest=sRequest.Replace("\\","/");

					//If a file is not requested, a / is appended.
					if ((sRequest.IndexOf(".")<1) && (!sRequest.EndsWith("/") ) ) {
						// For example, "GET /foo" becomes "GET /foo/", which then gets the 404
						// page.
						sRequest=sRequest+"/";
					}
					
					//Remove the first / and get the filename
					iStartPos=sRequest.IndexOf("/")+1;
					// Everything after the first '/' is path and query: "GET
					// /accessViolation.krak?url=a&domain=b" gives the file accessViolation.krak
					// and the variables url=a&domain=b. Any further '?' characters are kept inside
					// the variables.
					string sRequestedFile= sRequest.Substring(iStartPos);
					string[] sRequestParts=sRequestedFile.Split('?');
					sRequestedFile=sRequestParts[0];
					string sVars="";
					if (sRequestParts.Length>1)
					{
						for (int i2=1;i2<sRequestParts.Length;i2++){
							if (sVars=="")
							{
								sVars=sVars+sRequestParts[i2];
							}
							else
							{
								sVars=sVars+"?"+sRequestParts[i2];
							}
						}
					}
					else
					{
						sVars="";
					}
					string sStatusCode="";

				

					string sMimeType=GetMimeType(sRequestedFile);
					string sFormattedMessage="";

					// An empty path, as for "GET /", serves the menu like index.krak; unknown
					// paths get a 404 page echoing the HTML-encoded path and query.
					switch (sRequestedFile) {
						case "index.krak":
							sFormattedMessage=generateIndex();
							sStatusCode=" 200 OK";
							break;
						case "":
							sFormattedMessage=generateIndex();
							sStatusCode=" 200 OK";
							break;
						case "proxy.pac":
							sFormattedMessage=generateProxyPac(ref mySocket);
							sStatusCode=" 200 OK";
							break;
						case "info.krak":
							sFormattedMessage=generateProxyManagerInfo();
							sStatusCode=" 200 OK";
							break;
						case "accessViolation.krak":
							sFormattedMessage=generateProxyContentViolation(sVars);
							sStatusCode=" 200 OK";
							break;
					
						default:
							sFormattedMessage="<H2>404 Error!</H2>"+WebUtility.HtmlEncode(sVars)+"<br />"+WebUtility.HtmlEncode(sRequestedFile);
							sStatusCode=" 404 Not Found";
							break;
					}
					
					// Content-Length is the string length, which equals the byte count because
					// ASCII encoding writes one byte per character.
					SendHeader(sHttpVersion,sMimeType,sFormattedMessage.Length,sStatusCode,ref mySocket);
					SendToBrowser(sFormattedMessage,ref mySocket);

				}
				} catch (Exception) {
				} finally {
					// The socket is closed after every request, so each connection serves one
					// response.
					mySocket.Close();
				}
			}
		}
		
		/// <summary>
		/// Points the browser at port 3128 on the address the client used to reach this server: a
		/// local end point of a.b.c.d:81 gives PROXY a.b.c.d:3128.
		/// </summary>
		public string generateProxyPac(ref Socket mySocket) {
				string ipport=mySocket.LocalEndPoint.ToString();
		
			string[] myIP=ipport.Split(':');
			string autoConfig="function FindProxyForURL(url, host)\r\n{\r\nreturn \"PROXY "+ myIP[0] +":3128\";\r\n}";
			return autoConfig;
		}
		
		public string generateIndex() {
			
			string page="<html>\r\n<title>Kraken Config</title><body><h1>Main Menu</h1><ul><li><a href=\"/proxy.pac\">Proxy Auto-Configuration file</a></li><li><a href=\"info.krak\">Proxy Information</a></ul></body></html>";
			return page;
		}

		public string generateProxyAccessDebug() {
			string page="<html>\r\n<title>Kraken Config</title><body><h1>Proxy Access Debugging</h1>This feature has not yet been fully implemented<br /><a href=\"/index.krak\">Menu</a></body></html>";

			return page;
		}

		/// <summary>
		/// Splits the query on '&amp;', picks parameters whose names start with url and domain, and
		/// HTML-encodes their values into the page; a parameter given twice keeps its last value.
		/// </summary>
		public string generateProxyContentViolation(string variables) {
			
			
			string[] vars= variables.Split('&');
			string domain="";
			string url="";
			for (int i=0;i<vars.Length;i++){
				if (vars[i].StartsWith("url"))
					url=getVar(vars[i]);
				if (vars[i].StartsWith("domain"))
					domain=getVar(vars[i]);
			
			}
			string page="<html><title>Kraken Config</title><body><h1>Proxy Content Voilation</h1><p>You have been blocked from accessing this page due to it's content.</p><ul><li>URL: "+WebUtility.HtmlEncode(url)+"</li><li>Blocked domain: "+WebUtility.HtmlEncode(domain)+"</li></ul></body></html>";
			
			return page;
		}

		/// <summary>
		/// Returns the text after '=' only when the parameter holds exactly one '='; "url" and
		/// "url=a=b" both give an empty string.
		/// </summary>
		private string getVar(string var) {
			
			string varValue="";
			string[] allVals=var.Split('=');
			if (allVals.Length==2)
				varValue=allVals[1];
			return varValue;
		}
		
		/// <summary>
		/// Fetches the proxy's cache-manager info report over port 3128, reading until the proxy
		/// closes the connection, and returns it as HTML with a line break after each line.
		/// Connection failures throw to StartListen, which drops the request.
		/// </summary>
		public string generateProxyManagerInfo() {
			IPHostEntry HostEntry = Dns.Resolve("localhost");
		Console.WriteLine(HostEntry.HostName);
		IPAddress[] address = HostEntry.AddressList;


		IPEndPoint serverEndPoint = new IPEndPoint(address[0], 3128);
		Socket proxySocket=new Socket(serverEndPoint.AddressFamily,SocketType.Stream,ProtocolType.Tcp);
		proxySocket.Connect(serverEndPoint);
		Encoding ASCII=Encoding.ASCII;
		string command="GET cache_object://localhost/info HTTP/1.0\r\n\r\n";
		Byte[] byteGet=ASCII.GetBytes(command);

		Byte[]recvBytes=new Byte[256];
		proxySocket.Send(byteGet,byteGet.Length,0);

		int byteCount=proxySocket.Receive(recvBytes,recvBytes.Length,0);
		Console.WriteLine(byteCount);
		string strRetPage=null;
		strRetPage=strRetPage+ASCII.GetString(recvBytes,0,byteCount);
		while (byteCount > 0)
		{
			byteCount=proxySocket.Receive(recvBytes,recvBytes.Length,0);
			strRetPage=strRetPage+ASCII.GetString(recvBytes,0,byteCount);
			Console.WriteLine(strRetPage);
		}


		proxySocket.Shutdown(SocketShutdown.Both);
		proxySocket.Close();

		string line;

		System.IO.StringReader SReader = new System.IO.StringReader(strRetPage);
		string actualReturn="<html>\r\n<title>Kraken Config</title><body><h1>Proxy Information</h1>";
		while ((line=SReader.ReadLine()) != null) {
			
			actualReturn=actualReturn+line+"<br />";

		
		}

			actualReturn=actualReturn+"<a href=\"/index.krak\">Menu</a></ul></body></html>";

			return actualReturn;
		}
		/// <summary>
		/// Takes the lower-cased text after the first '.' and looks it up in the space-separated
		/// name:type list, so "proxy.pac" gives application/x-ns-proxy-autoconfig. With no dot the
		/// whole name is the extension, and "a.b.html" yields "b.html". Unmatched names return an
		/// empty string, which SendHeader turns into text/html.
		/// </summary>
		public string GetMimeType(string sRequestedFile) {
			string sMIMEType="";
			string extension="";

			sRequestedFile=sRequestedFile.ToLower();

			int iStart=sRequestedFile.IndexOf(".");

			//Get the Extension of the requested file
			extension=sRequestedFile.Substring(iStart+1);

			//Build the MIME Type string

			string[] GetTypes = System.Text.RegularExpressions.Regex.Split("pac:application/x-ns-proxy-autoconfig krak:text/html html:text/html htm:text/html xml:application/xml bmp:image/bmp jpg:image/jpeg jpeg:image/jpeg png:image/png"," ");
			try {
				foreach(string mimeType in GetTypes) {
					string [] tmp=mimeType.Split(':');
					if (tmp[0]==extension)
						sMIMEType=tmp[1];
				}
			}
			catch (Exception e) {
				MessageBox.Show("An Exception Occurred : " +e.ToString() );
			}
			
			return sMIMEType;
		}

		/// <summary>
		/// Writes the status line, content type, Accept-Ranges and Content-Length, ending with the
		/// blank line that separates the headers from the body sent next. sStatusCode carries its
		/// own leading space, as in "HTTP/1.1" + " 200 OK".
		/// </summary>
		public void SendHeader(string sHttpVersion, string sMIMEHeader, int iTotBytes, string sStatusCode, ref Socket mySocket) {
			string sBuffer="";
			// if Mime type is not provided set default to text/html
			if (sMIMEHeader.Length==0) {
				sMIMEHeader = "text/html";  // Default Mime Type is text/html
			}
			
			sBuffer=sBuffer + sHttpVersion + sStatusCode +"\r\n";
			sBuffer=sBuffer + "Content-Type: " + sMIMEHeader + "\r\n";
			sBuffer=sBuffer + "Accept-Ranges: bytes\r\n";
			sBuffer=sBuffer + "Content-Length: " + iTotBytes + "\r\n\r\n";
			SendToBrowser(sBuffer,ref mySocket);
		}

		/// <summary>
		/// Encodes the text as ASCII and sends it only while the socket reports connected; send
		/// errors are ignored, so the caller cannot tell whether the data arrived.
		/// </summary>
		public void SendToBrowser(string sData,ref Socket mySocket) { 
			Byte[] bSendData = Encoding.ASCII.GetBytes(sData);
			try	{
				if (mySocket.Connected) {
					mySocket.Send(bSendData, bSendData.Length,0);
				}
			}
			catch (Exception) {
				}

			                        
		}
	} 
}
