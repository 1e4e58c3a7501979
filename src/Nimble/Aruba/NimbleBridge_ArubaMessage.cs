/*
 * Wraps one native Aruba message in a SafeHandle and exposes its fields and tracking calls through
 * P/Invoke into NimbleCInterface. Sequential-layout structs mirror the native track, render and
 * action records and come back by value. Render and Action then turn the raw payloads into a
 * SimpleJSON node and a string dictionary. Every accessor passes the wrapper itself, so the
 * message must still be open, and the native object is freed by NimbleBridge_ArubaMessage_Dispose
 * when the handle is released.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Nimble.Aruba
{
    public class NimbleBridge_ArubaMessage : SafeHandle
    {
        /// <summary>
        /// Sequential layout copies fields by position, so field order and types must match the
        /// native struct exactly.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        public struct Track
        {
            public string m_experimentGrp;
            public string m_trackingTag;
            public string m_view;
            public string m_action;
            public string m_convert;
            public string m_error;
        };

        /// <summary>
        /// Raw render record as native code returns it; m_data holds JSON text that Render parses.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        public struct RenderImpl
        {
            public string m_asset;
            public int m_contentId;
            public string m_text;
            public string m_adUnitId;
            public string m_data;
        };

        /// <summary>
        /// m_data stays an unmanaged pointer here and is converted to a dictionary by Action.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        public struct ActionImpl
        {
            public string m_type;
            public IntPtr m_data;
        };

        /// <summary>
        /// Managed view of RenderImpl that is never marshalled, so it needs no layout attribute.
        /// </summary>
        public struct Render
        {
            public string m_asset;
            public int m_contentId;
            public string m_text;
            public string m_adUnitId;
            public JSONNode m_data;

            internal Render(RenderImpl renderImpl)
            {
                m_asset = renderImpl.m_asset;
                m_contentId = renderImpl.m_contentId;
                m_text = renderImpl.m_text;
                m_adUnitId = renderImpl.m_adUnitId;
                // Whatever SimpleJSON's Parse returns for an empty or malformed string becomes
                // m_data.
                m_data = JSON.Parse(renderImpl.m_data);
            }
        }

        public struct Action
        {
            public string m_type;
            public Dictionary<string, string> m_data;

            internal Action(ActionImpl actionImpl)
            {
                m_type = actionImpl.m_type;
                // The dictionary is built once here, from whatever ConvertPtrToDictionary reads at
                // the pointer.
                m_data = MarshalUtility.ConvertPtrToDictionary(actionImpl.m_data);
            }
        }

        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaMessage_Dispose(IntPtr wrapper);

        /// <summary>
        /// Default bool return marshalling reads a 4-byte Win32 BOOL, so the native export must
        /// return that width.
        /// </summary>
        [DllImport("NimbleCInterface")]
        private static extern bool NimbleBridge_ArubaMessage_isEmpty(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        private static extern string NimbleBridge_ArubaMessage_ToString(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaMessage_trackView(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaMessage_trackAction(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaMessage_trackConversion(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        private static extern bool NimbleBridge_ArubaMessage_hasReward(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        private static extern string NimbleBridge_ArubaMessage_getReward(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        private static extern bool NimbleBridge_ArubaMessage_hasClaimToken(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        private static extern string NimbleBridge_ArubaMessage_getClaimToken(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        private static extern string NimbleBridge_ArubaMessage_getRawData(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        private static extern Track NimbleBridge_ArubaMessage_getTrack(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        private static extern RenderImpl NimbleBridge_ArubaMessage_getRender(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        public static extern ActionImpl NimbleBridge_ArubaMessage_getAction(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        public static extern int NimbleBridge_ArubaMessage_getMessageId(NimbleBridge_ArubaMessage wrapper);

        [DllImport("NimbleCInterface")]
        public static extern string NimbleBridge_ArubaMessage_getType(NimbleBridge_ArubaMessage wrapper);

        /// <summary>
        /// Needed by the interop marshaller, which creates the wrapper through this parameterless
        /// constructor whenever a native export returns NimbleBridge_ArubaMessage, then stores the
        /// returned pointer in it.
        /// </summary>
        private NimbleBridge_ArubaMessage() : base(IntPtr.Zero, true)
        {
        }

        /// <summary>
        /// Used when a raw pointer is already in hand; the wrapper owns it from here on.
        /// </summary>
        internal NimbleBridge_ArubaMessage(IntPtr handle) : base(IntPtr.Zero, true)
        {
            SetHandle(handle);
        }

        public override bool IsInvalid
        {
            // A zero pointer or a closed wrapper counts as invalid, and SafeHandle then skips
            // ReleaseHandle.
            get { return IsClosed || handle == IntPtr.Zero; }
        }

        protected override bool ReleaseHandle()
        {
            NimbleBridge_ArubaMessage_Dispose(handle);
            return true;
        }

        public int getMessageId()
        {
            return NimbleBridge_ArubaMessage_getMessageId(this);
        }

        public string getType()
        {
            return NimbleBridge_ArubaMessage_getType(this);
        }

        public bool isEmpty()
        {
            return NimbleBridge_ArubaMessage_isEmpty(this);
        }

        public string toString()
        {
            return NimbleBridge_ArubaMessage_ToString(this);
        }

        /// <summary>
        /// trackView, trackAction and trackConversion only forward to native code and return
        /// nothing, so their outcome is visible only on the native side.
        /// </summary>
        public void trackView()
        {
            NimbleBridge_ArubaMessage_trackView(this);
        }

        public void trackAction()
        {
            NimbleBridge_ArubaMessage_trackAction(this);
        }

        public void trackConversion()
        {
            NimbleBridge_ArubaMessage_trackConversion(this);
        }

        public bool hasReward()
        {
            return NimbleBridge_ArubaMessage_hasReward(this);
        }

        /// <summary>
        /// Parses the native reward string on every call; hasReward is a separate query and is not
        /// consulted here.
        /// </summary>
        public JSONNode getReward()
        {
            return JSON.Parse(NimbleBridge_ArubaMessage_getReward(this));
        }

        public bool hasClaimToken()
        {
            return NimbleBridge_ArubaMessage_hasClaimToken(this);
        }

        public string getClaimToken()
        {
            return NimbleBridge_ArubaMessage_getClaimToken(this);
        }

        public string getRawData()
        {
            return NimbleBridge_ArubaMessage_getRawData(this);
        }

        /// <summary>
        /// Returned by value, so each call yields an independent Track struct.
        /// </summary>
        public Track getTrack()
        {
            return NimbleBridge_ArubaMessage_getTrack(this);
        }

        public Render getRender()
        {
            // Goes through Render(RenderImpl), so m_data is parsed again on every call.
            return new Render(NimbleBridge_ArubaMessage_getRender(this));
        }

        public Action getAction()
        {
            // Goes through Action(ActionImpl), so a new dictionary is built on every call.
            return new Action(NimbleBridge_ArubaMessage_getAction(this));
        }
    }
}
