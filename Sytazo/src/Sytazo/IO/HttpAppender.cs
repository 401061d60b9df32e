/*
 * Holds a target URL and a debug flag, both marked obsolete and hidden from the editor; the class
 * has no methods, so assigning either property only stores the value.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Net.Http;

namespace Sytazo.IO
{
    /// <summary>
    /// 负责将数据发送到http服务器
    /// </summary>
    [Obsolete("当前 http://collector.example:8888/add 已停止维护，请更换使用 Sytazo.DotNet.DataCollection 库代替，此类毫无作用")]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public class HttpAppender
    {
        #region property

        [Obsolete("当前 http://collector.example:8888/add 已停止维护，请更换使用 Sytazo.DotNet.DataCollection 库代替，此类毫无作用")]
        public string Url
        {
            get => _url;
            set => _url = value;
        }

        [Obsolete("当前 http://collector.example:8888/add 已停止维护，请更换使用 Sytazo.DotNet.DataCollection 库代替，此类毫无作用")]
        public bool IsDebug { get; set; }

        #endregion
        
        /// <summary>
        /// Backing field for Url; it starts at a fixed default address until the setter replaces
        /// it.
        /// </summary>
        private string _url = "http://collector.example:8888/add";
    }
}
