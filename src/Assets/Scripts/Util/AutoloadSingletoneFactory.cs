/*
 * Maps each singleton type's full name to a Resources path and builds a fresh GameObject from that
 * prefab on request. One private instance is created by the static field initializer, and its
 * constructor fills the table. AutoloadSingleton calls LoadInstance when no scene object of the
 * type exists, and Register adds entries from outside. A failed lookup, load or instantiation logs
 * an error and returns null.
 */
using System.Collections.Generic;
using UnityEngine;
using Common;

public sealed class AutoloadSingletoneFactory
{
    /// <summary>
    /// Each type is keyed by typeof(T).ToString(), the namespace-qualified name, so Network.User
    /// and a top-level User stay apart. A second entry for the same type would make Dictionary.Add
    /// throw and abort this constructor.
    /// </summary>
    private AutoloadSingletoneFactory()
    {
        RegisterM<AssetLoader>("Singletone/AssetLoader");
        RegisterM<LoadingController>("Singletone/LoadingController");
        
        RegisterM<Sound.SoundManager>("Sound/SoundManager");

        RegisterM<Network.DownloadController>("Network/DownloadController");
        RegisterM<Network.LoginController>("Network/LoginController");
        RegisterM<Network.oldLoginController>("Network/oldLoginController");
        RegisterM<Network.BattleRequest>("Network/BattleRequest");
        RegisterM<Network.BattleResult>("Network/BattleResult");
        RegisterM<Network.FormationUpdate>("Network/FormationUpdate");
        RegisterM<Network.UnitPowerUp>("Network/UnitPowerUp");
        RegisterM<Network.UnitEvolution>("Network/UnitEvolution");
        RegisterM<Network.PartyRequest>("Network/PartyRequest");
        RegisterM<Network.GachaRequest>("Network/GachaRequest");
        RegisterM<Network.UnitSell>("Network/UnitSell");
        RegisterM<Network.InnRest>("Network/InnRest");
        RegisterM<Network.UserTransfer>("Network/UserTransfer");
        RegisterM<Network.UserFind>("Network/UserFind");
        RegisterM<Network.TableRequest>("Network/TableRequest");
        RegisterM<Network.Follower>("Network/Follower");
        RegisterM<Network.Following>("Network/Following");
        RegisterM<Network.Follow>("Network/Follow");
        RegisterM<Network.Unfollow>("Network/Unfollow");
        RegisterM<Network.CastFriend>("Network/CastFriend");
        RegisterM<Network.SearchAdventurer>("Network/SearchAdventurer");
        RegisterM<Network.ByeFriend>("Network/ByeFriend");
        RegisterM<Network.Book>("Network/Book");
        RegisterM<Network.User>("Network/User");
        RegisterM<Network.Town>("Network/Town");
        RegisterM<Network.UnitFavorite>("Network/UnitFavorite");
        RegisterM<Network.NewUserCreate>("Network/NewUserCreate");
        RegisterM<Network.UserNameSet>("Network/UserNameSet");
        RegisterM<Network.UserFlagSet>("Network/UserFlagSet");
        RegisterM<Network.ShopProductBuy>("Network/ShopProductBuy");
        RegisterM<Network.ShopSpecialBuy>("Network/ShopSpecialBuy");
        RegisterM<Network.ShopListRequest>("Network/ShopListRequest");
        RegisterM<Network.ShopProductRestore>("Network/ShopProductRestore");
        RegisterM<Network.ShopProductPrepare>("Network/ShopProductPrepare");
        RegisterM<Network.MessageReceive>("Network/MessageReceive");
        RegisterM<Network.MessageReceiveAll>("Network/MessageReceiveAll");
        RegisterM<Network.Achieve>("Network/Achieve");
        RegisterM<Network.News>("Network/News");

        RegisterM<Network.VsDataRequest>("Network/VsDataRequest");
        RegisterM<Network.VsBattleRequest>("Network/VsBattleRequest");
        RegisterM<Network.VsBattleResult>("Network/VsBattleResult");

        RegisterM<Network.NetworkRequest>("Network/NetworkRequest");

        RegisterM<Chara.UnitCache>("Singletone/UnitCache");
        RegisterM<Chara.UnitIconCache>("Singletone/UnitIconCache");
        RegisterM<Item.ItemIconCache>("Singletone/ItemIconCache");
        RegisterM<Table.TableManager>("Singletone/TableManager");
        
        RegisterM<TitleEffectManager>("Singletone/TitleEffectManager");

        RegisterM<Data.AsyncDataWriter>("Singletone/AsyncDataWriter");
        RegisterM<Util.AsyncHelper>("Singletone/AsyncHelper");

        RegisterM<Battle.CutinIconCache>("Singletone/CutinIconCache");
        RegisterM<Battle.CutinObjCacheController>("Singletone/CutinObjCacheController");

        RegisterM<AnalyticsTracker>("Singletone/GoogleAnalytics");
        RegisterM<GlobalConfig>("Singletone/GlobalConfig");

        RegisterM<DebugInfo>("Singletone/DebugInfo");
        RegisterM<ExceptionHandler>("Singletone/ExceptionHandler");
        
        RegisterM<Demo.StoryPlayer>("Singletone/StoryPlayer");

        RegisterM<Menu.PresentIconUnitFactory>("Singletone/PresentIconUnitFactory");
        RegisterM<Menu.PresentIconMaterialFactory>("Singletone/PresentIconMaterialFactory");
        RegisterM<Menu.PresentIconItemFactory>("Singletone/PresentIconItemFactory");       
    }

    /// <summary>
    /// Built once when the class is first touched. The instance field initializer of
    /// resourcePathDict runs before this constructor body, so the dictionary already exists when
    /// RegisterM is called.
    /// </summary>
    private static AutoloadSingletoneFactory instance = new AutoloadSingletoneFactory();

    /// <summary>
    /// Trace for Util.AsyncHelper: that key gives "Singletone/AsyncHelper", Resources.Load finds
    /// the prefab under a Resources folder, and a new clone is returned. The caller, not this
    /// method, marks the clone to survive scene loads.
    /// </summary>
    public static GameObject LoadInstance<Type>()
    {
        var fileName = typeof(Type).ToString();
        if(!instance.resourcePathDict.ContainsKey(fileName))
        {
            Common.Debug.LogError("Must add resource path of [" + fileName + "] to AutoloadSingletoneFactory.");
            return null;
        }

        var path = instance.resourcePathDict[fileName];
        // The as cast yields null both when nothing is at the path and when the asset there is not
        // a GameObject, and both cases end in the same error.
        var prefab = Resources.Load(path) as GameObject;
        if (prefab == null)
        {
            Common.Debug.LogError(fileName + " prefab is not found.");
            return null;
        }
        var inst = GameObject.Instantiate(prefab) as GameObject;
        if (inst == null)
        {
            Common.Debug.LogError(fileName + " Instance could not instantiate.");
            return null;
        }

        return inst;
    }

    /// <summary>
    /// Keys are type full names and values are Resources paths without extension. The two need not
    /// share a name, as long as the prefab at the path holds the keyed component.
    /// </summary>
    Dictionary<string, string> resourcePathDict = new Dictionary<string, string>();

    /// <summary>
    /// Called from the constructor. It needs no static access because it runs on the instance being
    /// built.
    /// </summary>
    void RegisterM<Type>(string resourcePath)
    {
        resourcePathDict.Add(typeof(Type).ToString(), resourcePath);
    }
    /// <summary>
    /// Lets other code add a type before its first Instance access. Registering a type already in
    /// the table throws ArgumentException from Dictionary.Add.
    /// </summary>
    public static void Register<Type>(string resourcePath)
    {
        instance.resourcePathDict.Add(typeof(Type).ToString(), resourcePath);
    }
}
