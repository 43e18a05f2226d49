/*
 * Remoting object that carries messages of type T between processes. A caller invokes
 * OnMessageReceived and the subscribers of MessageReceived receive the message, and the object's
 * lease is set never to expire.
 */
using System;

namespace RenvaRen.Util.IPC
{
    /// <summary>
    /// IPCを使ってやり取りするデータ
    /// </summary>
    public sealed class IpcData<T> : MarshalByRefObject
    {
        public event Action<T> MessageReceived;

        /// <summary>
        /// リース機構を無効化
        /// MessageReceivedイベント解除のためにリモート間オブジェクトの参照を有効にしておく必要がある
        /// デフォルトだと参照がある場合に解放したとみなされてGCにより解体される
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            var lease =
                base.InitializeLifetimeService() as System.Runtime.Remoting.Lifetime.ILease;

            if(lease.CurrentState ==
            System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                // In .NET remoting a zero initial lease time means an infinite lease, and it can
                // only be set while the lease is still in its Initial state.
                lease.InitialLeaseTime = TimeSpan.Zero;
            }

            return lease;
        }

        public void OnMessageReceived(T message)
        {
            // With no subscribers the message is dropped.
            if (MessageReceived != null)
                MessageReceived(message);
        }
    }
}
