/*
 * Screen controller for the guild arena. On start it either enters the arena or, when returning
 * from a battle, resumes polling and fetches the battle result. AskServer is the polling loop: it
 * refreshes the basic panel, tries to match a pending attack, and asks the server to end the arena
 * when time runs out. At most one polling coroutine runs, held in askServerCoroutine, and it is
 * stopped when the object is disabled. Each request is an enumerator stepped inside the calling
 * coroutine, followed by a wait for the response object's IsDone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KightsGuildArenaMode : MonoBehaviour
{
    [SerializeField]
    GVGbasicPage basicPanel;
    KightsGuildArenaMode instance;
    public KightsGuildArenaMode Instance
    {
        get { return instance; }
    }
    IEnumerator askServerCoroutine;
    void Awake()
    {
        if (instance == null)
            instance = this;
    }
    /// <summary>
    /// Requires a login. The StageMode check must run before CurrentMode is set to the arena mode
    /// at the end, because that check is what detects a return from battle.
    /// </summary>
    void Start()
    {
        if (!ServerUtil.IsLogin())
            return;

        Resources.UnloadUnusedAssets();

        ClientData.instance.kgArena.Clear();
        

        if (GlobalStates.CurrentMode == GlobalStates.Mode.StageMode)
        {
            StartAskServer();

            StartCoroutine(AskBattleResult());

        }
        else
        {
            StartCoroutine(EnterArena());
        }
        
        StartCoroutine(AskTeamCoolDown());


        GlobalStates.CurrentMode = GlobalStates.Mode.KightsGuildArenaMode;
    }

    void OnDisable()
    {
        if (askServerCoroutine != null)
            StopCoroutine(askServerCoroutine);
    }


    void Update()
    { }

    /// <summary>
    /// Stops any running poll first, so two loops never query the server at once.
    /// </summary>
    void StartAskServer()
    {
        if (askServerCoroutine != null)
        {
            StopCoroutine(askServerCoroutine);
            askServerCoroutine = null;
        }

        askServerCoroutine = AskServer();
        StartCoroutine(askServerCoroutine);
    }

    /// <summary>
    /// If entering fails, the player is sent back to the "UISystem" scene; on success, polling
    /// starts.
    /// </summary>
    IEnumerator EnterArena()
    {
        KnightGuildArenaResponseObject kgao = new KnightGuildArenaResponseObject();
        IEnumerator e = ClientData.instance.kgArena.EnterArena(kgao);
        // Stepping the inner enumerator and yielding its Current runs its waits inside this
        // coroutine.
        while (e.MoveNext())
            yield return e.Current;
        while (!kgao.IsDone)
            yield return null;
        if (!kgao.Success)
        {
            Application.LoadLevel("UISystem");
        }
        else
        {
            StartAskServer();
        }
        
    }


    IEnumerator AskServer()
    {

        while (true)
        {
            // Polling ends once the arena activity is over.
            if (!ClientData.instance.kgArena.CheckInActivity())
                yield break;

            KnightGuildArenaResponseObject kgao = new KnightGuildArenaResponseObject();
            IEnumerator e = ClientData.instance.kgArena.AskServer(kgao);
            while (e.MoveNext())
                yield return e.Current;
            while (!kgao.IsDone)
                yield return null;

            if (kgao.Success)
            {
                basicPanel.UpdateData();
            }

            float attackLeftTime = 0f;
            // When an attack is pending and its wait time has not gone negative, the server is
            // asked for a match. If entry is granted, the stage scene loads and polling ends.
            if (ClientData.instance.kgArena.IsAttacking() && ClientData.instance.kgArena.GetClientAttackWaitLeftTime() >= 0)
            {
                kgao = new KnightGuildArenaResponseObject();
                e = ClientData.instance.kgArena.ArenaBattleMatch(kgao);
                while (e.MoveNext())
                    yield return e.Current;
                while (!kgao.IsDone)
                    yield return null;
                if (kgao.Success)
                {
                    bool enter = (bool)kgao.Args[0];
                    if (!enter)
                    {
                        long leftTime = ClientData.instance.kgArena.GetClientAttackWaitLeftTime();
                        // With under 3 s of attack wait left, the next poll waits that long; for
                        // example, 2 gives a 2 s wait. At 0 the arena timing below applies
                        // instead.
                        if (leftTime < 3)
                        {
                            attackLeftTime = leftTime;
                        }
                    }
                    else
                    {
                        InitPrefab.GoStageScene();
                        yield break;
                    }
                }
            }

            if (attackLeftTime > 0)
                yield return new WaitForSeconds(attackLeftTime);
            else
            {
                // With more than 3 s left in the arena, the loop polls every 3.1 s; otherwise it
                // waits out the remainder, for example 2 s. At 0 it asks the server to end the
                // arena: success ends polling, and ReloadData refreshes the remaining time and
                // waits for it.
                long arenaLeftTime = ClientData.instance.kgArena.GetArenaLeftTime();
                if (arenaLeftTime > 3)
                    yield return new WaitForSeconds(3.1f);
                else
                {
                    if (arenaLeftTime == 0)
                    {
                        kgao = new KnightGuildArenaResponseObject();
                        e = ClientData.instance.kgArena.AskArenaEnd(kgao);
                        while (e.MoveNext())
                            yield return e.Current;
                        while (!kgao.IsDone)
                            yield return null;
                        if (kgao.Success)
                        {
                            yield break;
                        }
                        else if (kgao.ReloadData)
                        {
                            arenaLeftTime = ClientData.instance.kgArena.GetArenaLeftTime();
                            yield return new WaitForSeconds((float)arenaLeftTime);
                        }

                    }
                    yield return new WaitForSeconds((float)arenaLeftTime);
                }
            }

        }


    }

    /// <summary>
    /// Requests the team cooldown and waits until the request completes.
    /// </summary>
    IEnumerator AskTeamCoolDown()
    {
        KnightGuildArenaResponseObject kgao = new KnightGuildArenaResponseObject();
        IEnumerator e = ClientData.instance.kgArena.AskTeamCoolDown(kgao);
        while (e.MoveNext())
            yield return e.Current;
        while (!kgao.IsDone)
            yield return null;
        if (!kgao.Success)
        {
            
        }
    }

    /// <summary>
    /// Requests the result of the last battle and waits until the request completes.
    /// </summary>
    IEnumerator AskBattleResult()
    {
        KnightGuildArenaResponseObject kgao = new KnightGuildArenaResponseObject();
        IEnumerator e = ClientData.instance.kgArena.AskBattleResult(kgao);
        while (e.MoveNext())
            yield return e.Current;
        while (!kgao.IsDone)
            yield return null;
        if (kgao.Success)
        {
        
        
        }
    }
}
