/*
 * Shared plumbing for the managed SDK layer. IDGenerator hands out ulong ids, and every
 * ICallbackObject takes one when constructed and registers itself in the single static
 * CallbackContainer. It stays there until Dispose, RemoveByType or Clear removes it.
 * ICallbackWrapper pairs an id with a managed delegate so a lookup by id or by delegate type can
 * reach it. IToCpp and IFromCpp are the conversion contracts between managed structs and their
 * native counterparts.
 */
using System;
using System.Collections.Generic;

namespace Caldafen.PCSDK
{
    internal static class BaseCommon
    {
        /// <summary>
        /// Runs task and swallows any exception, recording its message in
        /// callbackResult.result.exceptionMessage. The parameter is ref because CallbackResult is a
        /// struct, and a copy would lose the message.
        /// </summary>
        public static void TryCatchExecute(Action task, ref Base.CallbackResult callbackResult)
        {
            try
            {
                task();
            }
            catch (Exception ex)
            {
                callbackResult.result.exceptionMessage = ex.Message;
            }
        }

        public static void DebugLog(string message)
        {
        }

        /// <summary>
        /// pinvoke callback을 xamarin(mono) 에서 사용하기 위해 필요한 마크.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method)]
        internal class MonoPInvokeCallbackAttribute : Attribute
        {
            public MonoPInvokeCallbackAttribute(Type type) { }
        }

        /// <summary>
        /// 값 변형 되지 않는 부호없는 long 형 Id 생성
        /// </summary>
        internal class IDGenerator
        {
            private const ulong DEFAULT_ID_VALUE = 1;

            /// <summary>
            /// Ids start at 1, and IdVal is reset to 1 when it reaches ulong.MaxValue, so neither 0
            /// nor MaxValue is ever returned. A generated id therefore never equals the 0 that Base
            /// passes when there is no callback. Example: with IdVal at MaxValue-1 the call returns
            /// MaxValue-1; the next call resets, returns 1 and leaves IdVal at 2.
            /// </summary>
            public ulong GenerateId()
            {
                lock (LockObj)
                {
                    if (IdVal == ulong.MaxValue) IdVal = DEFAULT_ID_VALUE;
                    return IdVal++;
                }
            }

            private ulong IdVal = DEFAULT_ID_VALUE;

            private static object LockObj = new object();
        }

        /// <summary>
        /// Maps caller ids to live wrappers. Every method locks the dictionary, since wrappers are
        /// built on any thread the game calls from.
        /// </summary>
        internal class CallbackContainer
        {
            private readonly Dictionary<ulong, ICallbackObject> callbackDict = new Dictionary<ulong, ICallbackObject>();

            public void Add(ICallbackObject callbackObject)
            {
                lock (callbackDict)
                {
                    // Dictionary.Add throws ArgumentException if the id is already present. After
                    // the generator wraps around, that happens only if an old wrapper with the
                    // same id is still registered.
                    callbackDict.Add(callbackObject.CallerIdentifier, callbackObject);
                }
            }

            public void Remove(ulong id)
            {
                lock (callbackDict)
                {
                    callbackDict.Remove(id);
                }
            }

            public ICallbackWrapper<TManagedCallback> Find<TManagedCallback>(ulong callerIdentifier) where TManagedCallback : Delegate
            {
                lock (callbackDict)
                {
                    if (callbackDict.TryGetValue(callerIdentifier, out ICallbackObject foundCallback))
                    {
                        // The as cast returns null when the stored object is not a wrapper for
                        // TManagedCallback, so null means either an unknown id or a type mismatch.
                        return foundCallback as ICallbackWrapper<TManagedCallback>;
                    }
                }

                return null;
            }

            public ICallbackWrapper<TManagedCallback>[] FindCallbacks<TManagedCallback>() where TManagedCallback : Delegate
            {
                List<ICallbackWrapper<TManagedCallback>> foundList = new List<ICallbackWrapper<TManagedCallback>>();
                lock (callbackDict)
                {
                    foreach (ICallbackObject obj in callbackDict.Values)
                    {
                        if (obj.GetManagedCallbackType() == typeof(TManagedCallback))
                        {
                            foundList.Add(obj as ICallbackWrapper<TManagedCallback>);
                        }
                    }
                }

                return foundList.ToArray();
            }

            public void RemoveByType<TManagedCallback>() where TManagedCallback : Delegate
            {
                lock (callbackDict)
                {
                    // Iterates the array FindCallbacks returned, not the dictionary, so removing
                    // entries does not break the loop. FindCallbacks takes the same lock again,
                    // which Monitor allows on the thread that already holds it.
                    foreach (ICallbackWrapper<TManagedCallback> wrapper in FindCallbacks<TManagedCallback>())
                    {
                        callbackDict.Remove(wrapper.CallerIdentifier);
                    }
                }
            }


            public void Clear()
            {
                lock (callbackDict)
                {
                    callbackDict.Clear();
                }
            }

            public int Size()
            {
                lock (callbackDict)
                {
                    return callbackDict.Count;
                }
            }
        }

        internal abstract class ICallbackObject : IDisposable
        {
            public ulong CallerIdentifier
            {
                get;
                protected set;
            }

            static readonly IDGenerator IdCounter = new IDGenerator();
            /// <summary>
            /// One container for all wrappers; Base reaches it directly through its using static
            /// import of ICallbackObject.
            /// </summary>
            public static readonly CallbackContainer callbackContainer = new CallbackContainer();
            public ICallbackObject()
            {
                // Registration happens in this base constructor, before ICallbackWrapper's
                // constructor has assigned ManagedCallback.
                CallerIdentifier = IdCounter.GenerateId();
                callbackContainer.Add(this);
            }

            public abstract void Dispose();

            public abstract Type GetManagedCallbackType();
        }

        internal class ICallbackWrapper<TManagedCallback> : ICallbackObject where TManagedCallback : Delegate
        {
            public TManagedCallback ManagedCallback { get; private set; }

            public ICallbackWrapper(TManagedCallback managedCallback)
            {
                ManagedCallback = managedCallback;
            }

            public override void Dispose()
            {
                // Dispose only unregisters the id; nothing else is released.
                callbackContainer.Remove(CallerIdentifier);
            }

            /// <summary>
            /// Uses the delegate's runtime type, which is what FindCallbacks and RemoveByType
            /// compare against. Null while another thread is still constructing the wrapper.
            /// </summary>
            public override Type GetManagedCallbackType()
            {
                return ManagedCallback?.GetType();
            }
        }

        /// <summary>
        /// Base calls ToNativeStruct on a fresh native instance and keeps the returned value, not
        /// the instance it was called on.
        /// </summary>
        public interface IToCpp<Native, Managed>
        {
            Native ToNativeStruct(Managed externStruct);
        }

        public interface IFromCpp<Managed>
        {
            Managed ToExternStruct();
        }
    }
}
