using System;
using System.Net;

namespace RenvaRen.Util.Extension {
    class WebClientWithTimeout : WebClient
    {
        /// <summary>
        /// In milliseconds. It is read as each request is built, so a change affects only later
        /// requests.
        /// </summary>
        private int mTimeout = 10000; // デフォルト10秒

        /// <summary>
        /// リクエストがタイムアウトするまでの時間をミリ秒単位で取得または設定します。
        /// </summary>
        public int Timeout
        {
            get
            {
                return mTimeout;
            }
            set
            {
                mTimeout = value;
            }
        }

        /// <summary>
        /// 指定したアドレスへの WebRequest オブジェクトを返します。
        /// </summary>
        /// <param name="address">要求のインターネット リソースの URI。.</param>
        /// <returns>
        /// 指定したアドレスに固有の WebRequest または null。
        /// </returns>
        protected override WebRequest GetWebRequest(Uri address)
        {
            // Every request this client builds passes through here, so Timeout covers all
            // WebClient calls on it.
            WebRequest request = base.GetWebRequest(address);

            // タイムアウトを設定する
            request.Timeout = Timeout;

            return request;
        }
    }
}
