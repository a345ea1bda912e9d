/*
 * Tracks the state changes and timestamps of a SignalR hub connection and turns them into JSON for
 * reporting. IsErrorHubChannel moves the current state into HistoryHubState, keeps the latest
 * exception message, and stamps UTC times when the hub connects or disconnects. ToString changes
 * ErrorMessage itself: null becomes empty, and a note is appended on every call while the state is
 * Disconnected or Reconnecting. It then serializes the whole object with Newtonsoft.
 */
using System;
using welreTix.RemoteHelper;
using Microsoft.AspNetCore.SignalR.Client;
using System.Collections.Concurrent;

namespace welreTix.RemoteHelper
{
    public class ErrorVisitor
    {
        public string ErrorMessage { get; set; }
        public DateTime? _StartHubTime { get; set; }
        public DateTime? _EndHubTime { get; set; }
        public DateTime?[] _DataChannelCloseTime = new DateTime?[2];
        public DateTime? _StartGatheringTime { get; set; }
        public DateTime? _StartConnectionTime { get; set; }
        public HubConnectionState? HistoryHubState { get; set; }        
        public HubConnectionState? CurrentHubState { get; set; }

        internal void IsErrorHubChannel(HubConnectionState state, Exception ex = null)
        {
            // The previous state must be copied before CurrentHubState is overwritten, or the
            // history would equal the new state.
            HistoryHubState = CurrentHubState;
            CurrentHubState = state;
            // A null exception leaves the earlier message in place.
            if (ex != null && ex.Message != null)
            {
                ErrorMessage = ex.Message;
                
            }
            // Connecting and Reconnecting change no timestamp.
            if (state == HubConnectionState.Disconnected)
            {
                _EndHubTime = DateTime.UtcNow;
            }
            else if (state == HubConnectionState.Connected)
            {
                _StartHubTime = DateTime.UtcNow;
            }
        }

        public override string ToString()
        {
            if (ErrorMessage == null)
                ErrorMessage = String.Empty;
            if (CurrentHubState!=null)
            {
                if(CurrentHubState.Value == HubConnectionState.Disconnected || CurrentHubState.Value == HubConnectionState.Reconnecting)
                {
                    ErrorMessage += " websockets must reconecting ";
                }
            }
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);   
        }
    }
}
