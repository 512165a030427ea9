/*
 * Runs scripted sequences built from XML. An event owns an ordered list of sub-events and starts
 * them in order. A run of asynchronous sub-events can start together, while the first synchronous
 * one holds the sequence until it completes. LoadXML reads the shared attributes and turns each
 * child element of the node's first child into a concrete sub-event by element name, recursing
 * through that sub-event's own LoadXML. The expected order is LoadXML, then Initialize and
 * LoadContent, then BeginEvent, then Update and Draw each frame until Complete turns true. A skip
 * ID lets the player jump to another event with Start or the back keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Xml.Linq;

namespace GaltaVik.Events
{
    /// <summary>
    /// A plain Event acts only as a container; subclasses such as PlaySFX override the hooks and
    /// call the base methods so the shared bookkeeping still runs.
    /// </summary>
    public class Event
    {
        /// <summary>
        /// Ordered children in the order LoadXML read them, which is also the order they are begun
        /// in.
        /// </summary>
        protected List<Event> subEvents = new List<Event>();
        public List<Event> SubEvents
        {
            get { return subEvents; }
        }

        /// <summary>
        /// Sub-events that have been begun and not yet seen complete. UpdateRunningEvents updates
        /// these and removes finished ones, so several asynchronous children can run beside the
        /// synchronous one being waited on.
        /// </summary>
        protected List<Event> runningEvents = new List<Event>();
        protected FieldScreen fieldScreen;
        protected bool complete = false;

        protected bool running = false;
        public bool Running
        {
            get { return running; }
        }

        /// <summary>
        /// Index of the child the sequence is waiting on, normally the last synchronous one begun;
        /// it reaches or passes subEvents.Count once every child has been begun.
        /// </summary>
        protected int currentSubEvent = 0;

        protected bool updateEnemies = false;
        public bool UpdateEnemies
        {
            get { return updateEnemies; }
        }

        protected bool updateNPCs = false;
        public bool UpdateNPCs
        {
            get { return updateNPCs; }
        }

        protected int id;

        /// <summary>
        /// Starts true and changes only when the XML has a ClearState attribute.
        /// </summary>
        protected bool clearState = true;
        public bool ClearState
        {
            get { return clearState; }
        }

        /// <summary>
        /// -1 means no skip. Update and Draw treat only values above zero as a skip target, so a
        /// SkipEventID of 0 behaves like no skip.
        /// </summary>
        protected int skipEventID = -1;

        public bool Complete
        {
            get { return complete; }
        }

        public int ID
        {
            get { return id; }
        }

        /// <summary>
        /// False makes the sequence wait for this event to complete before the next sibling begins;
        /// a subclass returning true lets the following sibling begin in the same call.
        /// </summary>
        public virtual bool Asynchronous
        {
            get { return false; }
        }

        public virtual bool HasSubEvents
        {
            get
            {
                // An empty plain Event has nothing to run, but an empty subclass counts as having
                // work. With children, only the first child is checked, recursively. Example: a
                // plain Event whose first child is a PlaySFX returns true, while one whose first
                // child is an empty plain Event returns false.
                if (subEvents.Count == 0)
                    return GetType() != typeof(Event);
                return subEvents[0].HasSubEvents;
            }
        }

        SpriteFont tinyFont;

        public Event(FieldScreen fieldScreen)
        {
            this.fieldScreen = fieldScreen;
        }

        public virtual void Initialize()
        {
            // Resets this event and, recursively, every sub-event, so the sequence can be begun
            // again from the first child.
            complete = false;
            running = false;

            foreach (Event ev in subEvents)
                ev.Initialize();

            runningEvents.Clear();

            currentSubEvent = 0;
        }

        public virtual void LoadContent()
        {
            foreach (Event ev in subEvents)
                ev.LoadContent();

            // Every event, sub-events included, loads this content font for the skip prompt drawn
            // in Draw.
            tinyFont = fieldScreen.Content.Load<SpriteFont>("040b03");
            tinyFont.Spacing = 1;
        }

        public virtual void BeginEvent()
        {
            // A second call while running does nothing, so children already begun are not
            // restarted.
            if (running)
                return;

            complete = false;

            running = true;

            runningEvents.Clear();

            // Begins children from index 0 and continues while they are asynchronous, stopping on
            // the first synchronous one, which currentSubEvent then points at. Example: with
            // children [async A, sync B, C], A and B are begun and added to runningEvents, and
            // currentSubEvent is 1. If every child is asynchronous, all are begun and
            // currentSubEvent ends equal to the count.
            if (subEvents.Count > 0)
            {
                currentSubEvent = 0;

                while (currentSubEvent < subEvents.Count)
                {
                    subEvents[currentSubEvent].BeginEvent();
                    runningEvents.Add(subEvents[currentSubEvent]);

                    if (!(subEvents[currentSubEvent].Asynchronous))
                    {
                        break;                        
                    }
                    else
                    {
                        currentSubEvent++;
                    }
                }
            }
        }

        public virtual void EndEvent()
        {
            complete = true;
            running = false;

            // Asks the FieldScreen to drop this event from its queue once it is marked complete.
            fieldScreen.RemoveEventFromQueue(this);
        }

        public virtual void Update(GameTime gameTime)
        {
            // Skip is checked before any sub-event work. Pressing Start or one of the back keys
            // ends the whole event this frame and hands control to the event with skipEventID;
            // nothing else in this update runs.
            if (skipEventID > 0)
            {
                if (InputManager.ButtonJustPressed(Buttons.Start) ||
                    InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys))
                {
                    EndEvent();

                    fieldScreen.GaltaVikGame.SkipToEvent(skipEventID);

                    return;
                }
            }

            if (subEvents.Count > 0)
            {
                // A BlockEvent acts as a barrier. While anything begun before it is still in
                // runningEvents (the count includes the BlockEvent itself), only the running
                // events are updated. Once it is alone, it is ended here so the Complete check
                // below can advance past it.
                if (currentSubEvent < subEvents.Count)
                    if (subEvents[currentSubEvent] is BlockEvent)
                    {
                        if (runningEvents.Count > 1)
                        {
                            UpdateRunningEvents(gameTime);
                            return;
                        }
                        else
                        {
                            subEvents[currentSubEvent].EndEvent();
                        }

                    }

                // The index is past the end when every remaining child was asynchronous. A
                // completed synchronous child frees the sequence. In both cases the index moves
                // forward.
                if (currentSubEvent >= subEvents.Count || subEvents[currentSubEvent].Complete)
                {
                    currentSubEvent++;

                    // Check if the currentSubEvent is greater than or equal to the number of events
                    //  Also, check if there are running events
                    if (currentSubEvent >= subEvents.Count)
                    {                        
                        // With no children left to begin, the event ends only after every running
                        // asynchronous child has completed and been removed; until then they keep
                        // being updated each frame.
                        if (runningEvents.Count == 0)
                        {
                            // there are no running events

                            EndEvent();

                            return;
                        }

                        UpdateRunningEvents(gameTime);

                        return;
                    }

                    // Same start-up loop as BeginEvent: begin the next run of asynchronous
                    // children up to and including the next synchronous one. Example: with [sync
                    // A, async B, sync C], when A completes the index moves to 1, B and C are
                    // begun, and the index stops at 2.
                    while (currentSubEvent < subEvents.Count)
                    {
                        subEvents[currentSubEvent].BeginEvent();
                        runningEvents.Add(subEvents[currentSubEvent]);

                        if (!(subEvents[currentSubEvent].Asynchronous))
                        {
                            break;
                            
                        }
                        else
                        {
                            currentSubEvent++;
                        }
                    }

                    // Returning here means the newly begun children get their first Update on the
                    // next frame.
                    return;
                }

                // Normal case: the awaited child is still working, so every running child, that
                // one included, is updated.
                UpdateRunningEvents(gameTime);

            }
        }

        /// <summary>
        /// Updates first and removes afterwards, so a child that completes during its own Update is
        /// dropped in the same frame. The removal loop runs backwards so RemoveAt does not shift
        /// indices still to be checked.
        /// </summary>
        protected void UpdateRunningEvents(GameTime gameTime)
        {
            for (int i = 0; i < runningEvents.Count; i++)
            {
                runningEvents[i].Update(gameTime);                
            }

            for (int i = runningEvents.Count - 1; i >= 0; i--)
            {
                if (runningEvents[i].Complete)
                {
                    runningEvents.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Draws running children in the order they were begun, then the skip prompt on top.
        /// </summary>
        public virtual void Draw(GameTime gameTime)
        {
            for(int i = 0; i < runningEvents.Count; i++)
            {
                runningEvents[i].Draw(gameTime);
            }

            if (skipEventID > 0)
            {
                // Opens and closes its own SpriteBatch pair, so this must be called while the
                // batch is not already begun; XNA throws if Begin is called again before End.
                fieldScreen.SpriteBatch.Begin();

                // The prompt names the Start button when a controller is available and ESC
                // otherwise, drawn at (280, 6) in screen coordinates.
                if (InputManager.ControllerAvailable)
                    fieldScreen.SpriteBatch.DrawString(tinyFont, "Press \"START\" To Skip", new Vector2(280f, 6f), Color.White);
                else
                    fieldScreen.SpriteBatch.DrawString(tinyFont, "Press \"ESC\" To Skip", new Vector2(280f, 6f), Color.White);
                
                
                fieldScreen.SpriteBatch.End();
            }
        }

        public virtual void LoadXML(XElement node)
        {
            // Each attribute is optional and overrides the field default only when present;
            // int.Parse and bool.Parse throw FormatException on text they cannot read.
            if (node.Attribute("ID") != null)
            {
                id = int.Parse(node.Attribute("ID").Value);
            }

            if (node.Attribute("SkipEventID") != null)
            {
                skipEventID = int.Parse(node.Attribute("SkipEventID").Value);
            }

            if (node.Attribute("ClearState") != null)
            {
                clearState = bool.Parse(node.Attribute("ClearState").Value);
            }

            if (node.Attribute("UpdateEnemies") != null)
            {
                updateEnemies = bool.Parse(node.Attribute("UpdateEnemies").Value);
            }

            if (node.Attribute("UpdateNPCs") != null)
            {
                updateNPCs = bool.Parse(node.Attribute("UpdateNPCs").Value);
            }

            // Children are taken only from the first child element of the node, whose own child
            // nodes list the sub-events in order; text and comment nodes are skipped by the
            // XElement check below.
            if (node.Elements().Any())
            {
                foreach (XNode eventNode in node.Elements().First().Nodes())
                {
                    if (eventNode is XElement)
                    {
                        XElement eventElement = (XElement)eventNode;

                        Event newEvent = null;

                        // The element name picks the concrete event type; it must match one of
                        // these branches for newEvent to be set before LoadXML is called on it.
                        if (eventElement.Name == "DisablePlayerMovement")
                        {
                            newEvent = new DisablePlayerMovement(fieldScreen);
                        }
                        else if (eventElement.Name == "EnablePlayerMovement")
                        {
                            newEvent = new EnablePlayerMovement(fieldScreen);
                        }
                        else if (eventElement.Name == "LoadMap")
                        {
                            newEvent = new LoadMap(fieldScreen);
                        }
                        else if (eventElement.Name == "MoveCamera")
                        {
                            newEvent = new MoveCamera(fieldScreen);
                        }
                        else if (eventElement.Name == "LoadNPC")
                        {
                            newEvent = new LoadNPC(fieldScreen);
                        }
                        else if (eventElement.Name == "SetOpacity")
                        {
                            newEvent = new SetOpacity(fieldScreen);
                        }
                        else if (eventElement.Name == "FadeScreen")
                        {
                            newEvent = new FadeScreen(fieldScreen);
                        }
                        else if (eventElement.Name == "HidePlayer")
                        {
                            newEvent = new HidePlayer(fieldScreen);
                        }
                        else if (eventElement.Name == "ShowPlayer")
                        {
                            newEvent = new ShowPlayer(fieldScreen);
                        }
                        else if(eventElement.Name == "HideHUD")
                        {
                            newEvent = new HideHUD(fieldScreen);
                        }
                        else if (eventElement.Name == "ShowHUD")
                        {
                            newEvent = new ShowHUD(fieldScreen);
                        }
                        else if (eventElement.Name == "ShowDialog")
                        {
                            newEvent = new ShowDialog(fieldScreen);
                        }
                        else if (eventElement.Name == "PlayerFaceDown")
                        {
                            newEvent = new PlayerFaceDown(fieldScreen);
                        }
                        else if (eventElement.Name == "PlayerKneel")
                        {
                            newEvent = new PlayerKneel(fieldScreen);
                        }
                        else if (eventElement.Name == "PlayerStand")
                        {
                            newEvent = new PlayerStand(fieldScreen);
                        }
                        else if (eventElement.Name == "ChangeSpriteAnimation")
                        {
                            newEvent = new ChangeSpriteAnimation(fieldScreen);
                        }
                        else if (eventElement.Name == "MoveNPC")
                        {
                            newEvent = new MoveNPC(fieldScreen);
                        }
                        else if (eventElement.Name == "MoveEnemy")
                        {
                            newEvent = new MoveEnemy(fieldScreen);
                        }
                        else if (eventElement.Name == "UnLoadNPC")
                        {
                            newEvent = new UnloadNPC(fieldScreen);
                        }
                        else if (eventElement.Name == "MovePlayer")
                        {
                            newEvent = new MovePlayer(fieldScreen);
                        }
                        else if (eventElement.Name == "LoadMusic")
                        {
                            newEvent = new LoadMusic(fieldScreen);
                        }
                        else if (eventElement.Name == "EnableEnemies")
                        {
                            newEvent = new EnableEnemies(fieldScreen);
                        }
                        else if (eventElement.Name == "DisableEnemies")
                        {
                            newEvent = new DisableEnemies(fieldScreen);
                        }
                        else if (eventElement.Name == "GiveItem")
                        {
                            newEvent = new GiveItem(fieldScreen);
                        }
                        else if (eventElement.Name == "PlaySFX")
                        {
                            newEvent = new PlaySFX(fieldScreen);
                        }
                        else if (eventElement.Name == "StopSFX")
                        {
                            newEvent = new StopSFX(fieldScreen);
                        }
                        else if (eventElement.Name == "Sleep")
                        {
                            newEvent = new Sleep(fieldScreen);
                        }
                        else if (eventElement.Name == "SetBGMusicVolume")
                        {
                            newEvent = new SetBGMusicVolume(fieldScreen);
                        }
                        else if (eventElement.Name == "EndKeyItemRecieved")
                        {
                            newEvent = new EndKeyItemRecieved(fieldScreen);
                        }
                        else if (eventElement.Name == "SwitchTriggered")
                        {
                            newEvent = new SwitchTriggered(fieldScreen);
                        }
                        else if (eventElement.Name == "EnableSwitch")
                        {
                            newEvent = new EnableSwitch(fieldScreen);
                        }
                        else if (eventElement.Name == "PlayerAttack")
                        {
                            newEvent = new PlayerAttack(fieldScreen);
                        }
                        else if (eventElement.Name == "LockBGMusic")
                        {
                            newEvent = new LockBGMusic(fieldScreen);
                        }
                        else if (eventElement.Name == "UnlockBGMusic")
                        {
                            newEvent = new UnlockBGMusic(fieldScreen);
                        }
                        else if (eventElement.Name == "Prompt")
                        {
                            newEvent = new Prompt(fieldScreen);
                        }
                        else if (eventElement.Name == "SetFlag")
                        {
                            newEvent = new SetFlag(fieldScreen);
                        }
                        else if (eventElement.Name == "CheckFlag")
                        {
                            newEvent = new CheckFlag(fieldScreen);
                        }
                        else if (eventElement.Name == "SpawnBoss")
                        {
                            newEvent = new SpawnBoss(fieldScreen);
                        }
                        else if (eventElement.Name == "HasItem")
                        {
                            newEvent = new HasItem(fieldScreen);
                        }
                        else if (eventElement.Name == "BlockEvent")
                        {
                            newEvent = new BlockEvent(fieldScreen);
                        }
                        else if (eventElement.Name == "MoveCameraToPlayer")
                        {
                            newEvent = new MoveCameraToPlayer(fieldScreen);
                        }
                        else if (eventElement.Name == "LockCamera")
                        {
                            newEvent = new LockCamera(fieldScreen);
                        }
                        else if (eventElement.Name == "UnLockCamera")
                        {
                            newEvent = new UnLockCamera(fieldScreen);
                        }
                        else if (eventElement.Name == "StartShakeScreen")
                        {
                            newEvent = new StartShakeScreen(fieldScreen);
                        }
                        else if (eventElement.Name == "EndShakeScreen")
                        {
                            newEvent = new EndShakeScreen(fieldScreen);
                        }
                        else if (eventElement.Name == "ChangeFence")
                        {
                            newEvent = new ChangeFence(fieldScreen);
                        }
                        else if (eventElement.Name == "PrependEvent")
                        {
                            newEvent = new PrependEvent(fieldScreen);
                        }
                        else if (eventElement.Name == "EquipWeapon")
                        {
                            newEvent = new EquipWeapon(fieldScreen);
                        }
                        else if (eventElement.Name == "FallingBoulders")
                        {
                            newEvent = new FallingBoulders(fieldScreen);
                        }
                        else if (eventElement.Name == "GiveSpell")
                        {
                            newEvent = new GiveSpell(fieldScreen);
                        }
                        else if (eventElement.Name == "NPCFlicker")
                        {
                            newEvent = new NPCFlicker(fieldScreen);
                        }
                        else if (eventElement.Name == "OpenShop")
                        {
                            newEvent = new OpenShop(fieldScreen);
                        }
                        else if (eventElement.Name == "StartFlashEffect")
                        {
                            newEvent = new StartFlashEffect(fieldScreen);
                        }
                        else if (eventElement.Name == "EndFlashEffect")
                        {
                            newEvent = new EndFlashEffect(fieldScreen);
                        }
                        else if (eventElement.Name == "SetEnemyMovement")
                        {
                            newEvent = new SetEnemyMovement(fieldScreen);
                        }
                        else if (eventElement.Name == "HasGP")
                        {
                            newEvent = new HasGP(fieldScreen);
                        }
                        else if (eventElement.Name == "TakeGP")
                        {
                            newEvent = new TakeGP(fieldScreen);
                        }
                        else if (eventElement.Name == "HealPlayer")
                        {
                            newEvent = new HealPlayer(fieldScreen);
                        }
                        else if (eventElement.Name == "FadeMusic")
                        {
                            newEvent = new FadeMusic(fieldScreen);
                        }
                        else if (eventElement.Name == "LoadEnemy")
                        {
                            newEvent = new LoadEnemy(fieldScreen);
                        }
                        else if (eventElement.Name == "EnemyAutoAttack")
                        {
                            newEvent = new EnemyAutoAttack(fieldScreen);
                        }
                        else if (eventElement.Name == "SetEnemyState")
                        {
                            newEvent = new SetEnemyState(fieldScreen);
                        }
                        else if (eventElement.Name == "KillEnemy")
                        {
                            newEvent = new KillEnemy(fieldScreen);
                        }
                        else if (eventElement.Name == "PlayGlobalMusic")
                        {
                            newEvent = new PlayGlobalMusic(fieldScreen);
                        }
                        else if (eventElement.Name == "PlayLevelMusic")
                        {
                            newEvent = new PlayLevelMusic(fieldScreen);
                        }
                        else if (eventElement.Name == "ShowChargeInstructions")
                        {
                            newEvent = new ShowChargeInstructions(fieldScreen);
                        }
                        else if (eventElement.Name == "ShowIntroScreens")
                        {
                            newEvent = new ShowIntroScreens(fieldScreen);
                        }
                        else if (eventElement.Name == "ShowPopupTip")
                        {
                            newEvent = new ShowPopupTip(fieldScreen);
                        }
                        else if (eventElement.Name == "SetJournalEntryState")
                        {
                            newEvent = new SetJournalEntryState(fieldScreen);
                        }
                        else if (eventElement.Name == "ChangeBackground")
                        {
                            newEvent = new ChangeBackground(fieldScreen);
                        }
                        else if (eventElement.Name == "AddPopupText")
                        {
                            newEvent = new AddPopupText(fieldScreen);
                        }
                        else if (eventElement.Name == "RemovePopupText")
                        {
                            newEvent = new RemovePopupText(fieldScreen);
                        }
                        else if (eventElement.Name == "CheckTrialMode")
                        {
                            newEvent = new CheckTrialMode(fieldScreen);
                        }
                        else if (eventElement.Name == "ShowPurchaseScreen")
                        {
                            newEvent = new ShowPurchaseScreen(fieldScreen);
                        }
                        else if (eventElement.Name == "FadeMap")
                        {
                            newEvent = new FadeMap(fieldScreen);
                        }
                        else if (eventElement.Name == "ChangeFadeColor")
                        {
                            newEvent = new ChangeFadeColor(fieldScreen);
                        }
                        else if (eventElement.Name == "JumpNPC")
                        {
                            newEvent = new JumpNPC(fieldScreen);
                        }
                        else if (eventElement.Name == "Warp")
                        {
                            newEvent = new Warp(fieldScreen);
                        }
                        else if (eventElement.Name == "ShowTipScreen1")
                        {
                            newEvent = new ShowTipScreen1(fieldScreen);
                        }


                        // Each sub-event reads its own attributes and, through this same method,
                        // its own nested sub-events, so a script can nest to any depth with every
                        // level sharing this FieldScreen.
                        newEvent.LoadXML(eventElement);

                        // Added in document order, which is the order BeginEvent and Update start
                        // them in.
                        subEvents.Add(newEvent);

                        
                    }
                }
            }
        }
    }
}
