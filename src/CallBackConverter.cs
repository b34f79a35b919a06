/*
 * Picks a callback decoder from a message's first byte and decodes the message. One instance per
 * result type is kept in a static cache and reused, so each call for a given type refills the same
 * object. Unknown types yield null and leave the offset untouched, and a decoding failure is
 * rethrown with the type in its message.
 */
using System.Collections.Generic;

using Backend.Network.ProtocolSdk;

namespace Lib.Network
{
    public static class CallBackConverter
    {
        /// <summary>
        /// Holds one instance per type; a caller that keeps a returned object will see it change on
        /// the next decode of the same type.
        /// </summary>
        private static readonly Dictionary<ResultEventTypeEnum, CallBackBase> _cache = new Dictionary<ResultEventTypeEnum, CallBackBase>();

        public static CallBackBase? Decode(byte[] buffer, ref int offset)
        {
            // Only peeks at the type byte; the chosen Decode reads it again from the same offset.
            var type = (ResultEventTypeEnum)buffer[offset];
            CallBackBase? cb = null;
            if (_cache.ContainsKey(type))
            {
                cb = _cache[type];
            }
            else
            {
                switch (type)
                {
                    case ResultEventTypeEnum.ResultEvent_Thumbnail:
                        cb = new CallBack_Thumbnail();
                        break;

                    case ResultEventTypeEnum.ResultEvent_CreateProtection:
                        cb = new CallBack_CreateProtection();
                        break;

                    case ResultEventTypeEnum.ResultEvent_DeleteProtection:
                        cb = new CallBack_DeleteProtection();
                        break;

                    case ResultEventTypeEnum.ResultEvent_DeleteAllProtection:
                        cb = new CallBack_DeleteAllProtection();
                        break;

                    case ResultEventTypeEnum.ResultEvent_ProtectionList:
                        cb = new CallBack_SerializeProtection();
                        break;

                    case ResultEventTypeEnum.ResultEvent_CustomInfo:
                        cb = new CallBack_CustomInfo();
                        break;

                    case ResultEventTypeEnum.ResultEvent_ImportProgress:
                        cb = new CallBack_ImportProgress();
                        break;

                    case ResultEventTypeEnum.ResultEvent_Transfer:
                        cb = new CallBack_Transfer();
                        break;

                    case ResultEventTypeEnum.ResultEvent_ExportClipStatus:
                        cb = new CallBack_ExportClipStatus();
                        break;

                    case ResultEventTypeEnum.ResultEvent_StartImportTGA:
                        cb = new CallBack_StartImportTGA();
                        break;

                    case ResultEventTypeEnum.ResultEvent_ImportTGAFile:
                        cb = new CallBack_ImportTGAFile();
                        break;

                    case ResultEventTypeEnum.ResultEvent_StopImportTGA:
                        cb = new CallBack_StopImportTGA();
                        break;

                    case ResultEventTypeEnum.ResultEvent_GetTimeIDResult:
                        cb = new CallBack_GetTimeIDResult();
                        break;

                    case ResultEventTypeEnum.ResultEvent_E2EDelayTestPatternResult:
                        cb = new CallBack_E2EDelayTestPatternResult();
                        break;

                    default:
                        break;
                }
                // Only known types are cached, so an unknown byte runs the switch again on every
                // call and returns null.
                if (cb != null)
                {
                    _cache.Add(type, cb);
                }
            }

            if (cb != null)
            {
                try
                {
                    // The ref offset is written only after a successful decode, so on an exception
                    // it still points at the message's type byte.
                    offset = cb.Decode(buffer, offset);
                }
                catch (Exception ex)
                {
                    // Wraps any decoding error, such as a read past the buffer end, with the type
                    // name and keeps the original exception as the inner one.
                    throw new OperationCanceledException($"Decoding callback failed:{type}", ex);
                }
            }

            return cb;
        }
    }
}
