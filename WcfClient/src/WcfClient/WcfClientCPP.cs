/*
 * Gives callers that pass an ErrorCode pointer, instead of catching exceptions, access to a
 * ClientService. Each public call first writes kReserved and overwrites it with a code chosen by
 * the exception caught. Start moves the object from kInit to kRunning and, with auto-reconnect on,
 * subscribes to the client's server-state events. Stop aborts any reconnect thread, unsubscribes
 * and returns to kInit. Notify, Request and Broadcast build a header from the stored server name,
 * the timeout of 5000 and the stored id. A lost connection sets kBreaking and starts a thread that
 * restarts the client until a start succeeds.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using SOLLEVO.WCF.Framework;
using SOLLEVO.WCF.Network;
using WcfClient;

public class WCFCPP
{
	private ClientService _client;
	private string _serverName;
	private int _timeout;
	private string _id;
	private Thread _reconnectThread;
	private State _currentState;
	private bool _autoReconnect;

	public WCFCPP(string clientId)
	{
		this._serverName = "";
		this._timeout = 5000;
		this._id = null;
		this._reconnectThread = null;
		this._currentState = State.kInit;
		this._autoReconnect = true;
		this._client = new ClientService(clientId);
	}

	/// <summary>
	/// Does nothing while the state is not kInit, leaving the code kReserved.
	/// EndpointNotFoundException derives from CommunicationException, so it must be caught first.
	/// </summary>
	public unsafe void Start(string serverName, ErrorCode* errorCode, [MarshalAs(UnmanagedType.U1)] bool autoReconnect)
	{
		*errorCode = ErrorCode.kReserved;
		if (this._currentState == State.kInit)
		{
			this._serverName = serverName;

			try
			{
				this._client.Start(this._serverName);
				this._currentState = State.kRunning;
				// Stored only after a successful start, so Stop unsubscribes only the handler this
				// call attached.
				this._autoReconnect = autoReconnect;
				if (autoReconnect)
				{
					this._client.ServerStateChanged += this.ServiceStateRecall;
				}
			}
			catch (System.ServiceModel.EndpointNotFoundException)
			{
				*errorCode = ErrorCode.kINVALID_ARGUMENT_ERROR;
			}
			catch (System.ServiceModel.CommunicationException)
			{
				*errorCode = ErrorCode.kCOMMUNICATION_ERROR;
			}
			catch (Exception)
			{
				*errorCode = ErrorCode.kINTERNAL_ERROR;
			}
		}
	}

	public void Stop()
	{
		if (this._currentState != State.kInit)
		{
			if (this._reconnectThread != null && this._reconnectThread.IsAlive)
			{
				this._reconnectThread.Abort();
			}
			if (this._autoReconnect)
			{
				this._client.ServerStateChanged -= this.ServiceStateRecall;
			}
			// Resetting to kInit afterwards lets Start be called again.
			this._client.Stop(true);
			this._client.DisposeClient();
			this._currentState = State.kInit;
		}
	}

	public unsafe void Notify(string requestMessage, ErrorCode* errorCode)
	{
		RequestMessage request;

		*errorCode = ErrorCode.kReserved;
		request = new RequestMessage(new RequestMessageHeader(this._serverName, this._timeout, this._id), requestMessage);

		try
		{
			this._client.Notify(request);
		}
		catch (System.ServiceModel.CommunicationException)
		{
			*errorCode = ErrorCode.kCOMMUNICATION_ERROR;
		}
		catch (InvalidOperationException)
		{
			*errorCode = ErrorCode.kINVALID_SEQUENCE_ERROR;
		}
		catch (Exception)
		{
			*errorCode = ErrorCode.kINTERNAL_ERROR;
		}

	}

	public unsafe string Request(string requestMessage, ErrorCode* errorCode)
	{
		ResponseMessage response = null;
		RequestMessage request;

		*errorCode = ErrorCode.kReserved;
		request = new RequestMessage(new RequestMessageHeader(this._serverName, this._timeout, this._id), requestMessage);

		try
		{
			response = this._client.Request(request);
		}
		catch (System.ServiceModel.CommunicationException)
		{
			*errorCode = ErrorCode.kCOMMUNICATION_ERROR;
		}
		catch (InvalidOperationException)
		{
			*errorCode = ErrorCode.kINVALID_SEQUENCE_ERROR;
		}
		catch (Exception)
		{
			*errorCode = ErrorCode.kINTERNAL_ERROR;
		}

		// Content is read only when no exception set an error code; any failure returns an empty
		// string.
		return *errorCode == ErrorCode.kReserved ? response.Content : "";
	}

	public unsafe void Broadcast(string requestMessage, ErrorCode* errorCode)
	{
		RequestMessage request;

		*errorCode = ErrorCode.kReserved;
		request = new RequestMessage(new RequestMessageHeader(this._serverName, this._timeout, this._id), requestMessage);

		try
		{
			this._client.Broadcast(request);
		}
		catch (System.ServiceModel.CommunicationException)
		{
			*errorCode = ErrorCode.kCOMMUNICATION_ERROR;
		}
		catch (InvalidOperationException)
		{
			*errorCode = ErrorCode.kINVALID_SEQUENCE_ERROR;
		}
		catch (Exception)
		{
			*errorCode = ErrorCode.kINTERNAL_ERROR;
		}
	}

	private void ReconnectService()
	{
		ErrorCode errorCode = ErrorCode.kReserved;

		// Retries until a Start completes without an exception, sleeping 500 after every attempt.
		// For example, three failures and then a success give four attempts and four sleeps.
		do
		{
			try
			{
				this._client.Stop(true);
				this._client.Start(this._serverName);
				errorCode = ErrorCode.kReserved;
				_currentState = State.kRunning;
			}
			catch (System.ServiceModel.EndpointNotFoundException)
			{
				errorCode = ErrorCode.kINVALID_ARGUMENT_ERROR;
			}
			catch (System.ServiceModel.CommunicationException)
			{
				errorCode = ErrorCode.kCOMMUNICATION_ERROR;

			}
			catch (Exception)
			{
				errorCode = ErrorCode.kINTERNAL_ERROR;
			}
			Thread.Sleep(500);
		} while (errorCode != ErrorCode.kReserved);
	}

	private void ServiceStateRecall(object sender, ServiceState e)
	{
		// Other states are ignored. Each qualifying event starts a new thread and replaces
		// _reconnectThread, so Stop aborts only the most recent one.
		if (e == ServiceState.ConnectionLost || e == ServiceState.Reconnect)
		{
			this._currentState = State.kBreaking;
			this._reconnectThread = new Thread(this.ReconnectService);
			this._reconnectThread.Start();
		}
	}

	private enum State : int
	{
		kInit = 0,
		kRunning = 1,
		kBreaking = 2,
	}
}

namespace WcfClient
{
	/// <summary>
	/// kReserved, which is zero, serves as the success value for every method of WCFCPP.
	/// </summary>
	public enum ErrorCode : int
	{
		kReserved = 0,
		kCOMMUNICATION_ERROR = 1,
		kINVALID_SEQUENCE_ERROR = 2,
		kINVALID_ARGUMENT_ERROR = 3,
		kINTERNAL_ERROR = 5,
	}
}
