/*
 * Polls the game's player list every half second, compares it with a remembered set of identities,
 * and runs up to three reactions for each newcomer: a timed invulnerability guard with an optional
 * teleport, a money grant scaled by completed levels, and an on-screen plus room-wide
 * announcement. Update is the only entry point and must be called every frame. It first renews
 * active guards and drops expired notices, then runs DetectJoins when the throttle allows. Guards
 * and notices stay in lists that later frames revisit. Game members are reached by trying
 * candidate names through GameReflector and GameBridge, and each step catches its own exceptions
 * so that one failing reaction does not skip the others.
 */
using System;
using System.Collections.Generic;
using RepoManagerMod.Core;
using UnityEngine;

namespace RepoManagerMod.Modules;

/// <summary>
/// 中途加入增强。
///
/// 三个能力，均由配置开关控制：
///   1) 出生保护 —— 检测到新玩家后给他短暂无敌，可选传送到队友身边；
///   2) 追赶补偿 —— 把当前已完成层数换算成金钱补发；
///   3) 加入广播 —— 本地刷 HUD 公告，并尝试通过 Photon 事件向房间广播。
///
/// 检测靠**轮询玩家列表**做差量，不依赖房间事件。
/// 失败会走 Log.Warn / Log.Debug，部分同时刷 HUD（PushNotice）。
/// </summary>
public sealed class LateJoinEnhancements
{
    /// <summary>
    /// _bridge supplies the player list, _config the switches and amounts, and _world the money
    /// read and write used by the catch-up grant.
    /// </summary>
    private readonly GameBridge _bridge;
    private readonly PluginConfig _config;
    private readonly WorldManager _world;

    /// <summary>已知玩家身份集合（玩家 id / 名称）。然后差量检出加入者。</summary>
    private readonly HashSet<string> _known = new(StringComparer.Ordinal);

    /// <summary>正在保护中的加入者队列。</summary>
    private readonly List<Guard> _guards = new(4);

    /// <summary>当前生效的 HUD 公告（到期后自动清理）。</summary>
    private readonly List<HudNotice> _notices = new(8);

    /// <summary>公告列表（只读）—— HUD 每一帧读取</summary>
    public IReadOnlyList<HudNotice> Notices => _notices;

    /// <summary>累计检测到的加入者数量</summary>
    public int JoinedCount { get; private set; }

    /// <summary>最近一次加入事件的摘要（HUD 展示用）</summary>
    public string LastEventText { get; private set; } = "—";

    /// <summary>
    /// _baselineDone stays false until the first non-empty scan fills _known. _nextScan is the
    /// unscaledTime before which no scan runs. The two Warned flags make their messages fire at
    /// most once per instance.
    /// </summary>
    private bool _baselineDone;
    private float _nextScan;
    private bool _invulnWarned;
    private bool _soundWarned;

    /// <summary>
    /// Only stores the collaborators; nothing is scanned until Update is called.
    /// </summary>
    internal LateJoinEnhancements(GameBridge bridge, PluginConfig config, WorldManager world)
    {
        _bridge = bridge;
        _config = config;
        _world = world;
    }

    /// <summary>每帧调用：差量检测到加入者就地生效。</summary>
    public void Update(float deltaTime)
    {
        // 出生保护与传送持续维持（短窗口内强制写回 true / 取消）
        try { TickGuards(); }
        catch (Exception ex) { Log.Warn($"[增强] 出生保护续期异常：{ex.Message}"); }

        // 公告过期清理
        PruneNotices();

        // 差量检测自身节流（最多每 0.5 秒跑一次，不必每帧扫玩家列表）
        if (Time.unscaledTime < _nextScan) return;
        // Unscaled time keeps the throttle running while the game's time scale is paused or
        // slowed. The deadline is set before DetectJoins, so a scan that throws still waits the
        // full half second before the next try.
        _nextScan = Time.unscaledTime + 0.5f;
        try { DetectJoins(); }
        catch (Exception ex) { Log.Warn($"[增强] 加入检测异常：{ex.Message}"); }
    }

    // ==================================================================
    //  差量检测
    //
    //  做法：维护一份「已知玩家身份（玩家 id / 名称）」集合，每 0.5 秒重新扫描
    //    · 出现了集合里没有的身份 → 判定为新加入
    //    · 首次扫描一律建基线、不触发事件
    //    · 扫描后集合同步为当前玩家
    // ================================================================
    private void DetectJoins()
    {
        var players = _bridge.EnumeratePlayers();
        // Returning here leaves _known untouched, so an empty or null list does not wipe the
        // baseline.
        if (players is null || players.Count == 0) return;

        // Keyed by identity, so two entries that resolve to the same identity collapse into one
        // and the later entry wins.
        var current = new Dictionary<string, object>();
        foreach (var p in players)
        {
            var id = IdentityOf(p);
            // A player with neither a usable id nor a readable name is skipped and can never count
            // as a join.
            if (string.IsNullOrEmpty(id)) continue;
            current[id] = p;
        }

        // 扫描到「空集」= 玩家列表暂时不可用（场景重载、网络短暂断开），不当成离开
        if (current.Count == 0) return;

        // The first non-empty scan only records who is present, so players already in the room at
        // that point are never treated as late joiners.
        if (!_baselineDone)
        {
            foreach (var id in current.Keys) _known.Add(id);
            _baselineDone = true;
            Log.Debug($"[增强] 基线建立：{current.Count} 名玩家。");
            return;
        }

        // Newcomers are gathered before _known is replaced, because the comparison needs the
        // previous set.
        var newcomers = new List<string>();
        foreach (var id in current.Keys)
            if (!_known.Contains(id)) newcomers.Add(id);

        // 同步集合：已知集合替换为本次扫描到的玩家
        _known.Clear();
        // Because the set is replaced rather than added to, a player who leaves and later returns
        // with the same identity is detected as a new join.
        foreach (var id in current.Keys) _known.Add(id);

        foreach (var id in newcomers)
        {
            var player = current[id];
            var name = NameOf(player);
            JoinedCount++;
            LastEventText = $"{name} 加入（{DateTime.Now:HH:mm:ss}）";
            Log.Info($"[增强] 检测到中途加入：{name}（{id}）");

            // Each reaction has its own switch and its own try block, so a failed guard start
            // still lets the grant and announcement run.
            if (_config.EnhSpawnGuard.Value)
            {
                try { BeginGuard(player, name); }
                catch (Exception ex) { Log.Warn($"[增强] 出生保护启动失败：{ex.Message}"); }
            }

            if (_config.EnhCatchUp.Value)
            {
                try { GrantCatchUp(player, name); }
                catch (Exception ex) { Log.Warn($"[增强] 追赶补偿失败：{ex.Message}"); }
            }

            if (_config.EnhBroadcast.Value)
            {
                try { Announce(player, name); }
                catch (Exception ex) { Log.Warn($"[增强] 加入播报失败：{ex.Message}"); }
            }
        }
    }

    /// <summary>从玩家对象里找稳定身份（优先玩家 id，退而求其次用名称）。</summary>
    private static string IdentityOf(object? player)
    {
        if (player is null) return "";

        var idRead = GameBridge.ReadInt(player, "PlayerId", "playerId", "ActorNumber",
                                        "actorNumber", "OwnerActorNr", "ownerActorNr", "OwnerId");
        // A result of 0 counts as no id, so a player whose id really is 0 falls back to the name.
        // The prefixes keep ids and names apart: id 3 gives "id:3", while a player named 3 gives
        // "nm:3".
        if (idRead != 0) return ("id:" + idRead);

        var name = NameOf(player);
        // "?" is the not-found value from NameOf, and it is excluded so that nameless players do
        // not all share one identity.
        if (!string.IsNullOrEmpty(name) && name != "?") return ("nm:" + name);

        return "";
    }

    /// <summary>读取玩家名（逐一尝试常见成员名，读不到返回 "?"）。</summary>
    private static string NameOf(object? player)
    {
        try
        {
            var read = GameReflector.ProbeInstanceMember(player, "playerName", "PlayerName",
                                                         "userName", "UserName", "Name");
            // Whatever the probe returns is turned to text, and an empty result also ends in "?".
            if (read.Success && read.Value != null)
            {
                var text = read.Value.ToString();
                if (!string.IsNullOrEmpty(text)) return text;
            }
        }
        catch { }
        return "?";
    }

    // ==================================================================
    //  出生保护
    //
    //  做法（游戏成员未知 → 逐一候选探测）：
    //    1) 让该玩家对象的「无敌 / godMode」置 true，维持 EnhSpawnGuardSeconds 秒；
    //    2) 可选：把他传到最近的存活队友附近（队友 position 偏移一小段距离）。
    //
    //  不拦截伤害，而是在目标对象上持续写一个布尔成员，
    //  保护期过后撤销。候选成员全部没命中时告警一次。
    // ==================================================================
    private void BeginGuard(object player, string name)
    {
        // The setting is clamped to 0–30, so 45 becomes 30. Zero or a negative value disables the
        // guard, and then nothing is queued or announced.
        var seconds = Mathf.Clamp(_config.EnhSpawnGuardSeconds.Value, 0, 30);
        if (seconds <= 0f) return;

        // This only queues the guard. The flag is first written by TickGuards at the start of the
        // next Update.
        _guards.Add(new Guard
        {
            Player = player,
            Name = name,
            Until = Time.unscaledTime + seconds
        });
        Log.Info($"[增强] 出生保护：{name} 获得 {seconds:0.#} 秒无敌。");
        PushNotice($"[保护] {name} 出生保护 {seconds:0.#}s", HudNoticeKind.Success, 3f);
    }

    /// <summary>保护中的玩家队列 —— 每帧续写无敌标志，期满自动撤销。</summary>
    private sealed class Guard
    {
        public object? Player;
        /// <summary>
        /// Until is an unscaledTime deadline. Teleported limits the teleport to one attempt per
        /// guard, even when that attempt fails.
        /// </summary>
        public float Until;
        public bool Teleported;
        public string Name = "?";
    }

    /// <summary>每帧：把队列里还在保护期的玩家的「无敌标志」续写为 true；跑完的撤销并出队。</summary>
    private void TickGuards()
    {
        if (_guards.Count == 0) return;

        // The loop walks backwards so that RemoveAt does not shift entries it has not visited yet.
        for (var i = _guards.Count - 1; i >= 0; i--)
        {
            var g = _guards[i];
            // A null player counts as expired and is removed at once.
            var expired = g.Player is null || Time.unscaledTime >= g.Until;

            if (!expired)
            {
                // 首次可用时尝试把人传到现有玩家身边（可选）
                if (!g.Teleported && _config.EnhSpawnGuardTeleport.Value)
                {
                    // The flag is set before the attempt, so a failing or throwing teleport is not
                    // retried every frame.
                    g.Teleported = true;
                    TryTeleportNearTeammate(g);
                }

                // The flag is written every frame rather than once, so any reset during the window
                // is overwritten on the next frame.
                SetInvulnerable(g.Player!, true);
                continue;
            }

            // On expiry the flag is written false, which clears it even if it was already true
            // before the guard began.
            SetInvulnerable(g.Player, false);
            _guards.RemoveAt(i);
        }
    }

    /// <summary>强制写入无敌标志（逐成员尝试，均未命中则告警一次）。</summary>
    private void SetInvulnerable(object? player, bool on)
    {
        if (player is null) return;

        var hit = false;
        // Every candidate name is written, not only the first hit, so a type exposing several of
        // these members gets all of them set.
        foreach (var m in new[] { "godMode", "GodMode", "isInvincible", "invincible", "invulnerable", "noDamage" })
        {
            if (GameReflector.SetInstanceProp(player, m, on).Success) hit = true;
        }

        // _invulnWarned is shared by all guards, so the warning and notice appear once per
        // instance, not once per frame or per player.
        if (!hit && !_invulnWarned)
        {
            _invulnWarned = true;
            Log.Warn("[增强] 未找到玩家无敌成员，出生保护仅做提示不生效（需本地核对成员名或改 Harmony 拦截伤害）。");
            PushNotice("出生保护未生效：未找到无敌成员", HudNoticeKind.Warn, 5f);
        }
    }

    /// <summary>把加入者传到现有存活玩家附近（极简实现：位置 = 队友 position + 小偏移）。</summary>
    private void TryTeleportNearTeammate(Guard g)
    {
        try
        {
            // 挑距离最近、不是自己、且还活着的玩家当锚点
            object? anchor = null;
            var bestDist = float.MaxValue;
            var hasSelf = TryGetPosition(g.Player!, out var selfPos);

            foreach (var q in _bridge.EnumeratePlayers())
            {
                // Reference comparison skips the newcomer's own object.
                if (q is null || q == g.Player) continue;
                if (GameBridge.ReadFlag(q, "isDead", "IsDead", "dead", "isDeadState")) continue;
                if (!TryGetPosition(q, out var pos)) continue;

                // When the newcomer's own position cannot be read, every distance is 0, so the
                // first living player with a readable position becomes the anchor.
                var dist = hasSelf ? Vector3.Distance(selfPos, pos) : 0f;
                if (dist < bestDist)
                {
                    bestDist = dist;
                    anchor = q;
                }
            }

            if (anchor is null)
            {
                Log.Debug("[增强] 未找到存活队友，跳过传送。");
                return;
            }

            if (!TryGetPosition(anchor, out var target)) return;

            // 出生在队友身旁 1.5m 处，避免卡在同一格里
            var offset = new Vector3(1.5f, 0f, 1.5f);
            // The offset is in world axes: a teammate at (10, 0, 4) gives a target of (11.5, 0,
            // 5.5), at the teammate's height.
            if (TrySetPosition(g.Player!, target + offset))
                Log.Info($"[增强] {g.Name} 已传送到队友身边。");
            else
                Log.Warn("[增强] 传送失败：未找到可写的 Transform.position。");
        }
        catch (Exception ex) { Log.Warn($"[增强] 传送异常：{ex.Message}"); }
    }

    /// <summary>尝试多种路径读坐标：玩家对象的 transform.position / position 成员。</summary>
    private static bool TryGetPosition(object player, out Vector3 pos)
    {
        // pos is zeroed first because an out parameter must be assigned on every return path.
        pos = Vector3.zero;
        try
        {
            var t = GameReflector.ProbeInstanceMember(player, "transform", "Transform", "playerTransform");
            if (!t.Success || t.Value is null) return false;

            var p = GameReflector.ProbeInstanceMember(t.Value, "position", "Position");
            // The value must arrive as a boxed Vector3; any other type counts as unreadable.
            if (!p.Success || p.Value is not Vector3 v) return false;

            pos = v;
            return true;
        }
        catch { return false; }
    }

    /// <summary>写 transform.position（候选路径）。</summary>
    private static bool TrySetPosition(object player, Vector3 pos)
    {
        try
        {
            var t = GameReflector.ProbeInstanceMember(player, "transform", "Transform", "playerTransform");
            if (!t.Success || t.Value is null) return false;

            // Only the transform's position member is written. If either the probe or the write
            // fails, the result is false and the caller logs it.
            return GameReflector.SetInstanceProp(t.Value, "position", pos).Success;
        }
        catch { return false; }
    }

    // ==================================================================
    //  中途加入奖励 —— 当前已完成层数 → 补发金钱
    //
    //  层数来源（候选探测）：
    //    · RunManager / RoundDirector / GameDirector / LevelGenerator 的层数成员
    //    · 读不到就按 0 计，不当成硬错误
    //
    //  写入：WorldManager.SetMoney
    // ==================================================================
    private void GrantCatchUp(object player, string name)
    {
        var layers = ReadCompletedLayers();
        // With no completed levels nothing is granted, even when the base amount is positive.
        if (layers <= 0) { Log.Debug("[增强] 追赶补偿：当前进度为 0 层，跳过。"); return; }

        // Negative settings are raised to 0. For example, base 100, 50 per level and 3 levels give
        // 100 + 50 × 3 = 250.
        var baseCoin = Mathf.Max(0, _config.EnhCatchUpBase.Value);
        var perLayer = Mathf.Max(0, _config.EnhCatchUpPerLayer.Value);
        var total = baseCoin + perLayer * layers;
        if (total <= 0) return;

        // The amount is added to the balance WorldManager reads, which takes no player argument.
        // SetMoney is only called after a successful read.
        var readResult = _world.ReadMoney(out var money);
        if (!readResult.ok)
        {
            Log.Warn($"[增强] 追赶补偿：读取金钱失败 —— {readResult.message}");
            PushNotice("追赶补偿未生效：读不到金钱", HudNoticeKind.Warn, 5f);
            return;
        }

        var setResult = _world.SetMoney(money + total);
        if (setResult.ok)
        {
            Log.Info($"[增强] 追赶补偿：{name} 补发 {total}（{layers} 层 × {perLayer} + {baseCoin}）。");
            PushNotice($"[补偿] 已为 {name} 补发 {total} 元（{layers} 层进度）", HudNoticeKind.Success, 6f);
        }
        else
        {
            Log.Warn($"[增强] 追赶补偿写入失败 —— {setResult.message}");
            PushNotice($"追赶补偿未生效：{setResult.message}", HudNoticeKind.Warn, 5f);
        }
    }

    /// <summary>读取当前已完成层数（候选探测；读不到返回 0）。</summary>
    private static int ReadCompletedLayers()
    {
        try
        {
            // Only the first type FindType resolves is probed. If that type lacks the level
            // members, the other names in the list are not tried.
            var runType = GameReflector.FindType("RunManager", "RoundDirector", "GameDirector", "LevelGenerator");
            if (runType is null) return 0;

            // 静态字段 / 属性优先
            var stat = GameReflector.ProbeStaticMember(runType, "levelsCompleted", "completedLevels",
                                                        "currentLevel", "levelNum", "Level");
            // A static member that reads but does not convert to int falls through to the Instance
            // lookup.
            if (stat.Success && GameReflector.TryAsInt(stat.Value, out var staticLevels)) return staticLevels;

            // 再试 Instance 单例
            var inst = GameReflector.ProbeStaticMember(runType, "Instance", "instance");
            if (inst.Success && inst.Value is not null)
            {
                var m = GameReflector.ProbeInstanceMember(inst.Value, "levelsCompleted", "completedLevels",
                                                          "currentLevel", "levelNum");
                if (m.Success && GameReflector.TryAsInt(m.Value, out var instanceLevels)) return instanceLevels;
            }
        }
        catch (Exception ex) { Log.Debug($"[增强] 层数读取异常：{ex.Message}"); }
        // Any failure yields 0, which GrantCatchUp treats as no progress and Announce shows as
        // level 1.
        return 0;
    }

    // ==================================================================
    //  加入广播（尽力而为）
    //
    //  做法：
    //    1) 本地 HUD 公告 —— 文案里带「xxx 加入，当前第 N 层，X 人」
    //    2) 房间广播：反射查找 PhotonNetwork.RaiseEvent 并发送文案，找不到就跳过
    // ==================================================================
    private void Announce(object player, string name)
    {
        var layers = ReadCompletedLayers();
        var total = Mathf.Max(_known.Count, 1);
        // The text shows completed levels plus one, so 2 levels gives level 3. The count comes
        // from _known, which DetectJoins has just replaced with the current scan, so it includes
        // the newcomer, and Max keeps it at least 1.
        var text = $"「{name}」中途加入了房间 · 第 {layers + 1} 层 · {total} 人";

        PushNotice(text, HudNoticeKind.Info, 6f, big: true);
        Log.Info($"[播报] {text}");

        if (_config.EnhBroadcastSound.Value) TryPlayJoinSound();
        TryBroadcastToRoom(text);
    }

    /// <summary>本地音效（候选入口探测；找不到就静默跳过）。</summary>
    private void TryPlayJoinSound()
    {
        try
        {
            var sm = GameReflector.FindType("AudioManager", "SoundManager", "Audio.AudioManager");
            if (sm is null)
            {
                if (!_soundWarned) { _soundWarned = true; Log.Debug("[播报] 未找到音效管理器，播报静音。"); }
                return;
            }

            var inst = GameReflector.ProbeStaticMember(sm, "Instance", "instance");
            var manager = inst.Success ? inst.Value : null;
            if (manager is null) return;

            foreach (var call in new[] { "PlaySound", "Play", "PlayOneShot" })
            {
                // Each candidate method is called with the single argument "join", and the first
                // success ends the loop.
                if (GameReflector.InvokeInstance(manager, call, "join").Success) return;
            }

            // _soundWarned is shared with the missing-manager case, so only one of the two
            // messages is ever logged.
            if (!_soundWarned) { _soundWarned = true; Log.Debug("[播报] 音效入口未命中，播报静音。"); }
        }
        catch (Exception ex) { Log.Debug($"[播报] 音效异常：{ex.Message}"); }
    }

    /// <summary>房间广播：反射调 PhotonNetwork.RaiseEvent（找不到类型就跳过）。</summary>
    private void TryBroadcastToRoom(string text)
    {
        try
        {
            var pnType = GameReflector.FindType("Photon.Pun.PhotonNetwork", "PhotonNetwork");
            if (pnType is null) return;

            var optsType = GameReflector.FindType("Photon.Realtime.RaiseEventOptions", "RaiseEventOptions");
            var sendType = GameReflector.FindType("Photon.Realtime.SendOptions", "SendOptions");
            if (optsType is null || sendType is null)
            {
                Log.Debug("[播报] 未找到 Photon 事件参数类型，跨端播报跳过。");
                return;
            }

            // 事件参数用默认构造；发送选项优先取 SendOptions.SendReliable
            var opts = Activator.CreateInstance(optsType);
            // Uses the static SendReliable field when it exists, and otherwise a default
            // SendOptions instance.
            var reliable = GameReflector.GetField(sendType, "SendReliable", false)?.GetValue(null)
                           ?? Activator.CreateInstance(sendType);

            // 确认存在 RaiseEvent(byte, object, RaiseEventOptions, SendOptions) 重载
            if (GameReflector.GetMethod(pnType, "RaiseEvent",
                    new[] { typeof(byte), typeof(object), optsType, sendType }, false) is null)
            {
                Log.Debug("[播报] 未找到 PhotonNetwork.RaiseEvent 签名，跨端播报跳过。");
                return;
            }

            // The payload is the same text shown locally, and nothing in this class handles the
            // event when it is received.
            var invoked = GameReflector.InvokeStatic(pnType, "RaiseEvent",
                (byte)173, text, opts!, reliable!);
            if (!invoked.Success)
            {
                Log.Debug($"[播报] RaiseEvent 未成功：{invoked.Reason}");
            }
        }
        catch (Exception ex) { Log.Debug($"[播报] 跨端广播异常：{ex.Message}"); }
    }

    // ==================================================================
    //  HUD 公告
    // ==================================================================
    private void PushNotice(string text, HudNoticeKind kind, float seconds, bool big = false)
    {
        // The duration is at least one second, so 0.2 becomes 1. Expiry is an unscaledTime
        // deadline checked by PruneNotices.
        _notices.Add(new HudNotice
        {
            Text = text,
            Kind = kind,
            Until = Time.unscaledTime + Mathf.Max(1f, seconds),
            Big = big
        });
    }

    private void PruneNotices()
    {
        if (_notices.Count == 0) return;
        for (var i = _notices.Count - 1; i >= 0; i--)
        {
            // The comparison is strictly greater, so a notice still shows in the frame where time
            // equals Until.
            if (Time.unscaledTime > _notices[i].Until) _notices.RemoveAt(i);
        }
    }
}

/// <summary>单条 HUD 公告（颜色 / 大小分级，便于重大事件醒目展示）。</summary>
public sealed class HudNotice
{
    /// <summary>
    /// Until is an unscaledTime deadline set by PushNotice, and Big is set only for join
    /// announcements.
    /// </summary>
    public string Text = "";
    public HudNoticeKind Kind;
    public float Until;
    public bool Big;
}
