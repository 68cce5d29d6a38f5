/*
 * Decides whether the local player is host and may use the panel, reading
 * PhotonNetwork.IsMasterClient through reflection so Photon is never referenced at compile time.
 * Refresh recomputes both flags from this probe and two config switches. Every failed lookup
 * resolves to host, so the panel stays usable when Photon cannot be found.
 */
using System;
using System.Reflection;

namespace RepoManagerMod.Core
{
    /// <summary>
    /// 权限判断：谁能用面板、谁是房主
    /// 房主身份走 PhotonNetwork.IsMasterClient，但用反射且带多个兜底名
    /// </summary>
    internal sealed class PermissionManager
    {
        private readonly PluginConfig _config;

        /// <summary>
        /// Both flags stay true until the first Refresh call.
        /// </summary>
        public bool IsHost { get; private set; } = true;
        public bool CanUsePanel { get; private set; } = true;

        public PermissionManager(PluginConfig config)
        {
            _config = config;
        }

        /// <summary>重新探测主机状态（在加载关卡、进房间时调用一次即可）</summary>
        public void Refresh()
        {
            IsHost = DetectIsMasterClient();

            // HostOnly overrides HostOpenToOthers. With HostOnly off and HostOpenToOthers on, a
            // non-host player still gets access; with both off, only the host does.
            if (_config.HostOnly.Value)
            {
                // 仅主机可用：只要探测到的主机身份为 true 就放行
                CanUsePanel = IsHost;
            }
            else
            {
                CanUsePanel = IsHost || _config.HostOpenToOthers.Value;
            }

            Log.Debug($"[权限] IsHost={IsHost}, CanUsePanel={CanUsePanel}, HostOnly={_config.HostOnly.Value}");
        }

        /// <summary>
        /// 通过反射读取 PhotonNetwork.IsMasterClient。
        /// 任何读取都必须 try/catch，读不到就当本地主机处理，绝不抛异常。
        /// </summary>
        private static bool DetectIsMasterClient()
        {
            try
            {
                // 先按全名 Photon.Pun.PhotonNetwork 找，找不到再按短名
                Type netType = FindType("Photon.Pun.PhotonNetwork", "PhotonNetwork");
                if (netType != null)
                {
                    // Only a public static property is read; a missing property or a non-bool
                    // value falls through to treating the player as host.
                    var prop = netType.GetProperty("IsMasterClient", BindingFlags.Public | BindingFlags.Static);
                    if (prop != null && prop.GetValue(null) is bool b)
                        return b;
                }

                Log.Debug("[权限] 未探测到 PhotonNetwork.IsMasterClient，按本地主机处理。");
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn("[权限] 主机身份探测异常，按本地主机处理。");
                Log.Error("[权限] 探测异常", ex);
                return true;
            }
        }

        /// <summary>
        /// Searches every loaded assembly for the full name first. Failing that, it returns the
        /// first type whose simple name matches, in the order the assemblies are listed. Assemblies
        /// that throw while their types are listed are skipped.
        /// </summary>
        private static Type FindType(string fullName, string shortName)
        {
            // 先按全名在所有已加载程序集里找
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    var t = asm.GetType(fullName, throwOnError: false);
                    if (t != null) return t;
                }
                catch { /* 忽略单个程序集的反射异常 */ }
            }
            // 退一步：在所有程序集里按短名搜
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch { continue; }
                foreach (var t in types)
                {
                    if (t.Name == shortName) return t;
                }
            }
            return null;
        }
    }
}
