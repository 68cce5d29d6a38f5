/*
 * Reads and changes the round's world state through the game bridge: money, free shop, level /
 * shop / arena switching by index, completed levels, extraction points and the map. Each
 * capability resolves its manager type from GameBridge's candidate lists and takes the first scene
 * object of that type; members are then tried by candidate names, the first hit wins. Every action
 * returns a success flag with a message for the caller to show, and fails with a reason when the
 * game lacks the type, the object or the member.
 */
using System;
using System.Collections.Generic;
using RepoManagerMod.Core;

namespace RepoManagerMod.Modules
{
    /// <summary>
    /// 世界 / 回合模块：金钱、免费商店、场景切换、层数进度、撤离点与地图。
    /// 全部经反射候选名访问，未命中时返回原因。
    /// </summary>
    public sealed class WorldManager
    {
        /// <summary>
        /// Used both for the status probes and to resolve each capability's type in FindAll.
        /// </summary>
        private readonly GameBridge _bridge;

        // 成员候选名。新版本改名时只改这里对应的一行
        private static readonly string[] MoneyMembers = { "money", "currency", "totalMoney" };
        /// <summary>
        /// Tried in order on read and on write; the first member that succeeds is the one used.
        /// </summary>
        private static readonly string[] PriceMembers = { "priceMultiplier", "itemValueMultiplier" };
        // 层数：与 LateJoinEnhancements 读取已完成层数的类型、单例与成员候选一致
        private static readonly string[] RunTypes = { "RunManager", "RoundDirector", "GameDirector", "LevelGenerator" };
        /// <summary>
        /// Order matters: SetFirst writes only the first of these that the run object accepts.
        /// </summary>
        private static readonly string[] LayerMembers = { "levelsCompleted", "completedLevels", "currentLevel", "levelNum" };

        /// <summary>
        /// Price multiplier read when the free shop was switched on, written back when it is
        /// switched off.
        /// </summary>
        private float _normalPrice = 1f;

        /// <summary>
        /// Each status probes afresh on every read; the capability names match the ones the actions
        /// pass to FindManager.
        /// </summary>
        public FeatureStatus MoneyStatus { get { return _bridge.Probe("Money", GameBridge.MoneyManagerTypes, "金钱管理器"); } }
        public FeatureStatus ShopStatus { get { return _bridge.Probe("Shop", GameBridge.ShopTypes, "商店"); } }
        public FeatureStatus LevelStatus { get { return _bridge.Probe("Level", GameBridge.LevelTypes, "关卡管理器"); } }
        public FeatureStatus ArenaStatus { get { return _bridge.Probe("Arena", GameBridge.ArenaTypes, "竞技场"); } }
        public FeatureStatus ExtractionStatus { get { return _bridge.Probe("Extraction", GameBridge.ExtractionTypes, "撤离点"); } }
        public FeatureStatus MapStatus { get { return _bridge.Probe("Map", GameBridge.MapTypes, "地图"); } }

        internal WorldManager(GameBridge bridge)
        {
            _bridge = bridge;
        }

        /// <summary>
        /// value stays 0 on every failure; the manager is the first scene object of the resolved
        /// money type.
        /// </summary>
        public (bool ok, string message) ReadMoney(out int value)
        {
            value = 0;
            object manager = FindManager("Money", GameBridge.MoneyManagerTypes);
            if (manager == null) { return (false, "读取金钱失败：场景中未找到金钱管理器。"); }
            ReflectResult read = GameReflector.ProbeInstanceMember(manager, MoneyMembers);
            if (!read.Success || !GameReflector.TryAsInt(read.Value, out value)) { return (false, "读取金钱失败：" + read.Reason); }
            return (true, $"当前金钱：{value}。");
        }

        public (bool ok, string message) SetMoney(int value)
        {
            object manager = FindManager("Money", GameBridge.MoneyManagerTypes);
            if (manager == null) { return (false, "设定金钱失败：场景中未找到金钱管理器。"); }
            // Writes the first money member that accepts the value and leaves the others alone.
            ReflectResult set = SetFirst(manager, MoneyMembers, value);
            if (!set.Success) { return (false, "设定金钱失败：" + set.Reason); }
            return (true, $"金钱已设为 {value}。");
        }

        /// <summary>免费商店：开启时价格系数写 0，关闭时写回开启前的系数。</summary>
        public (bool ok, string message) SetFreeShop(bool on)
        {
            // When switching on, the current multiplier is saved first so that switching off can
            // restore it; switching off before any switch-on writes the initial 1.
            object shop = FindManager("Shop", GameBridge.ShopTypes);
            if (shop == null) { return (false, "免费商店失败：场景中未找到商店对象。"); }
            if (on)
            {
                ReflectResult read = GameReflector.ProbeInstanceMember(shop, PriceMembers);
                if (!read.Success) { return (false, "免费商店失败：" + read.Reason); }
                // Convert.ToSingle accepts a numeric member of any type, so a double 1.5 becomes
                // 1.5f.
                _normalPrice = Convert.ToSingle(read.Value);
            }
            ReflectResult set = SetFirst(shop, PriceMembers, on ? 0f : _normalPrice);
            if (!set.Success) { return (false, "免费商店失败：" + set.Reason); }
            return (true, on ? "免费商店已开启。" : "免费商店已关闭，价格已恢复。");
        }

        /// <summary>
        /// The index is passed as the single argument to the first candidate method that can be
        /// invoked.
        /// </summary>
        public (bool ok, string message) SwitchLevel(int index)
        {
            return CallOn("Level", GameBridge.LevelTypes, "关卡", new[] { "ChangeLevel", "LoadLevel", "SwitchLevel" }, index);
        }

        public (bool ok, string message) SwitchShop(int index)
        {
            return CallOn("Shop", GameBridge.ShopTypes, "商店", new[] { "ChangeShop", "LoadShop", "SwitchShop" }, index);
        }

        public (bool ok, string message) SwitchArena(int index)
        {
            return CallOn("Arena", GameBridge.ArenaTypes, "竞技场", new[] { "ChangeArena", "LoadArena", "SwitchArena" }, index);
        }

        /// <summary>写入已完成层数（追赶补偿与加入播报读取的同一成员）。</summary>
        public (bool ok, string message) SetCompletedLayers(int layers)
        {
            // Unlike the other actions, this one does not search the scene: it takes a type from
            // RunTypes and reaches its object through a static Instance or instance member.
            Type runType = GameReflector.FindType(RunTypes);
            if (runType == null) { return (false, "设置层数失败：未找到进度管理器（候选：" + string.Join(" / ", RunTypes) + "）。"); }
            ReflectResult inst = GameReflector.ProbeStaticMember(runType, "Instance", "instance");
            // A missing singleton and a null singleton both end here, with the probe's reason
            // appended.
            if (!inst.Success || inst.Value == null) { return (false, "设置层数失败：未取到进度管理器单例。" + inst.Reason); }
            ReflectResult set = SetFirst(inst.Value, LayerMembers, layers);
            if (!set.Success) { return (false, "设置层数失败：" + set.Reason); }
            return (true, $"已完成层数已设为 {layers}。");
        }

        /// <summary>激活下一个既未激活也未完成的撤离点（按场景顺序）。</summary>
        public (bool ok, string message) ActivateNextExtraction()
        {
            // Points come in the order FindObjectsOfType returns them: with A completed, B active
            // and C idle, C is chosen; the loop stops at the first eligible point whether or not
            // its call succeeds.
            foreach (object point in FindAll("Extraction", GameBridge.ExtractionTypes))
            {
                if (GameBridge.ReadFlag(point, "isActive", "active") || GameBridge.ReadFlag(point, "isCompleted", "completed")) { continue; }
                return CallMethods(point, "撤离点", new[] { "Activate", "ActivateExtraction", "ActivatePoint" }, new object[0]);
            }
            return (false, "没有可激活的撤离点。");
        }

        /// <summary>直接完成当前已激活的撤离点。</summary>
        public (bool ok, string message) CompleteExtraction()
        {
            // Only the isActive or active flag is checked, and the first active point found is the
            // one that gets completed.
            foreach (object point in FindAll("Extraction", GameBridge.ExtractionTypes))
            {
                if (!GameBridge.ReadFlag(point, "isActive", "active")) { continue; }
                return CallMethods(point, "撤离", new[] { "Complete", "CompleteExtraction", "Finish" }, new object[0]);
            }
            return (false, "没有进行中的撤离点（请先激活）。");
        }

        public (bool ok, string message) RevealMap()
        {
            // No arguments are passed, so the params array in CallOn is empty.
            return CallOn("Map", GameBridge.MapTypes, "地图", new[] { "RevealMap", "RevealAll", "DiscoverAll" });
        }

        /// <summary>
        /// what only labels the message; when no scene object is found, the call fails before any
        /// method is tried.
        /// </summary>
        private (bool ok, string message) CallOn(string capability, string[] types, string what, string[] methods, params object[] args)
        {
            object target = FindManager(capability, types);
            if (target == null) { return (false, what + "操作失败：场景中未找到对应对象。"); }
            return CallMethods(target, what, methods, args);
        }

        /// <summary>
        /// Method names are tried in order and the first successful call wins; on failure only the
        /// last candidate's reason is reported, such as SwitchLevel's when ChangeLevel and
        /// LoadLevel also fail.
        /// </summary>
        private static (bool ok, string message) CallMethods(object target, string what, string[] methods, object[] args)
        {
            string reason = "";
            foreach (string method in methods)
            {
                ReflectResult call = GameReflector.InvokeInstance(target, method, args);
                if (call.Success)
                {
                    Log.Debug($"[世界] 调用 {method} 成功。");
                    return (true, what + "操作已完成（" + method + "）。");
                }
                reason = call.Reason;
            }
            return (false, what + "操作失败：" + reason);
        }

        /// <summary>Writes the first member that takes the value; the failure keeps the last reason.</summary>
        private static ReflectResult SetFirst(object target, string[] members, object value)
        {
            // This starting failure is what remains when members is empty, and its reason then
            // ends up after the candidate list below.
            ReflectResult set = ReflectResult.Fail("候选成员为空", null);
            foreach (string member in members)
            {
                set = GameReflector.SetInstanceProp(target, member, value);
                if (set.Success) { return set; }
            }
            // The message lists every candidate, then the reason from the last attempt only.
            return ReflectResult.Fail("候选成员均未命中（" + string.Join(" / ", members) + "）；" + set.Reason, null);
        }

        private object FindManager(string capability, string[] types)
        {
            // Returns the first object FindAll yields, or null when it yields none.
            foreach (object found in FindAll(capability, types)) { return found; }
            return null;
        }

        /// <summary>Scene objects of the capability's resolved type, through Object.FindObjectsOfType.</summary>
        private IEnumerable<object> FindAll(string capability, string[] types)
        {
            // ResolveType picks the game type for the capability; UnityEngine.Object is also found
            // by name, so the search runs entirely through reflection.
            Type type = _bridge.ResolveType(capability, types);
            Type objectType = GameReflector.FindType(new[] { "UnityEngine.Object", "Object" });
            // If either lookup fails, the result is an empty sequence, which every caller treats
            // as no object found.
            if (type == null || objectType == null) { return new object[0]; }
            // The resolved type is the sole argument to FindObjectsOfType; a failed call also
            // yields an empty sequence.
            ReflectResult found = GameReflector.InvokeStatic(objectType, "FindObjectsOfType", type);
            return found.Success ? GameReflector.SafeEnumerable(found.Value) : new object[0];
        }
    }
}
