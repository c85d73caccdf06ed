/*
 * Runs a line-oriented TCP text server on a background thread and forwards each received line to a
 * RunOrStay through Handle. Start launches the listener thread, which serves one client at a time
 * on port 7171 and buffers UTF-8 text until a carriage return ends a command. OnDestroy stops the
 * listener. connectedTcpClient is shared by the reading loop and SendOutcommingMessage, which
 * writes to whichever client is current.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

public class TCPVoiceCommandServer : MonoBehaviour
{
    private TcpListener tcpListener;
    private Thread tcpListenerThread;
    private TcpClient connectedTcpClient;
	public RunOrStay registrant;

    void Start()
    {
        // AcceptTcpClient and the read loop block, so they run off Unity's main thread, and Handle
        // is called on this thread too.
        tcpListenerThread = new Thread(new ThreadStart(ListenForIncommingRequests));
        tcpListenerThread.IsBackground = true; // Ensure thread stops when application quits

        tcpListenerThread.Start();
    }

	// Update is called once per frame
    void Update()
    {
    }

	void OnDestroy()
	{
		tcpListener?.Stop();
	}

	/// <summary>
	/// registrant must be set before the first command arrives, since it is used without a null
	/// check.
	/// </summary>
	public void Handle(string message){
	  print(message);
	  registrant.Handle(message);
	}

    private void ListenForIncommingRequests()
    {
        try
        {
            // Create listener on all interfaces, port 7171. 			
			tcpListener = new TcpListener(IPAddress.Any, 7171);
            tcpListener.Start();
            Debug.Log("Server is listening");

            // Incomming message buffer
            Byte[] bytes = new Byte[1024];
            // Clients are served one after another; the next is not accepted until the current one
            // disconnects.
            while (true)
            {
                using (connectedTcpClient = tcpListener.AcceptTcpClient())
                {                    
                    // Get a stream object for reading 					
                    using (NetworkStream stream = connectedTcpClient.GetStream())
                    {
                        Debug.Log("A client is connected");
						// Read incomming stream into byte arrary. 						
						string incommingData = "";
						// One Decoder per connection keeps state across reads, so a multi-byte
						// character split between two reads still decodes correctly.
						Decoder decoder = Encoding.UTF8.GetDecoder();
						while (true)
						{
							if (stream.DataAvailable)
							{
								int length = 0;
								try
								{
									length = stream.Read(bytes, 0, bytes.Length);
								}
								catch (System.IO.IOException ioException)
								{
									Debug.Log("IOException " + ioException.ToString());
								}
								// Zero means the peer closed the stream or the read threw, and
								// either one ends this client.
								if (length == 0)
								{
									break;
								}
								
								char[] chars = new char[decoder.GetCharCount(bytes, 0, length)];
								decoder.GetChars(bytes, 0, length, chars, 0);
								string incommingDataChunk = new string(chars);
								
								incommingData += incommingDataChunk;
								
								Debug.Log("received: " + incommingData);
								// Each carriage return ends one command, and Trim drops a
								// following newline. For example, "dopredu\r\nbum\r" yields
								// "dopredu" then "bum". Text after the last \r waits for more
								// data.
								while (incommingData.Contains("\r"))
								{
									int end = incommingData.IndexOf('\r');
									Handle(incommingData.Substring(0, end).Trim());
									incommingData = incommingData.Substring(end + 1);
								}
							}
							else if (connectedTcpClient.Client.Poll(0, SelectMode.SelectRead))
							{
								// When no data is available, a readable poll means the peer has
								// closed the connection.
								break;
							}
							// Polls every 100 ms instead of blocking in Read.
							Thread.Sleep(100);
						}
                    }
                }
            }
        }
        catch (SocketException socketException)
        {
            Debug.Log("SocketException " + socketException.ToString());
        }
    }

	/// <summary>
	/// Returns silently when no client has connected; the message is written as UTF-8 bytes with no
	/// line terminator added.
	/// </summary>
	private void SendOutcommingMessage(string message)
    {
        if (connectedTcpClient == null)
        {
            return;
        }

        try
        {
            // Get a stream object for writing. 			
            NetworkStream stream = connectedTcpClient.GetStream();
            if (stream.CanWrite)
            {
                // Convert string message to byte array.                 				
				byte[] bytes = Encoding.UTF8.GetBytes(message);
                // Write byte array to socketConnection stream.               				
                stream.Write(bytes, 0, bytes.Length);
            }
        }
        catch (SocketException socketException)
        {
            Debug.Log("Socket exception: " + socketException);
        }
    }
}
