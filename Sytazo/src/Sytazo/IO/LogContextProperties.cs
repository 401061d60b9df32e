using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;

namespace Sytazo.IO
{

    /// <summary>
    /// 线程特定的上下文属性的集合。
    /// 此类无法实例化。
    /// </summary>
    [Obsolete("此类毫无作用，请默默删除")]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public sealed class LogContextProperties : IEnumerable<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Internal, so Log.CustomProperties is the only instance outside this assembly.
        /// </summary>
        internal LogContextProperties()
        {
        }

        /// <summary>
        /// 获取或设置在当前上下文中，以 <paramref name="name"/> 为键的值。
        /// </summary>
        /// <param name="name">查找属性的键。这个键一般是人工指定字符串，且区分大小写。</param>
        /// <returns>以 <paramref name="name"/> 为键的值。</returns>
        [Obsolete("此方法毫无作用，请默默删除")]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public string? this[string name]
        {
            // Dictionary indexer: an unknown name throws KeyNotFoundException, and names are
            // matched case-sensitively.
            get => CustomProperties[name];

            // Adds the name or replaces its value. Null values are allowed.
            set => CustomProperties[name] = value;
        }

        /// <summary>
        /// 返回循环访问集合的枚举数。
        /// </summary>
        /// <returns>
        /// 用于枚举集合的 <see cref="T:System.Collections.Generic.IEnumerator`1"/>。
        /// </returns>
        [Obsolete("此方法毫无作用，请默默删除")]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public IEnumerator<KeyValuePair<string, string?>> GetEnumerator()
        {
            return CustomProperties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Static: every thread and instance reads and writes this same dictionary, which is safe
        /// for use from several threads at once.
        /// </summary>
        internal static readonly ConcurrentDictionary<string, string?> CustomProperties = new ConcurrentDictionary<string, string?>();
    }
}
