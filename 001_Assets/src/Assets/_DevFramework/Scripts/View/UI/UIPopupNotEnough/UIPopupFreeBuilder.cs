/*
 * Popup that pays gems to free a busy builder: it finishes the object the builder is working on
 * (currentObj) and then starts the requested action on nextObj. Open reads popupData as [Type,
 * currentObj, nextObj, int price]. EventConfirm moves or activates a builder through the current
 * screen, charges gems only if currentObj is still under construction, and finishes currentObj. It
 * then sets hadBuilder on nextObj and starts the purchase, upgrade, obstacle removal or wall
 * upgrade. Screen calls and tracking are wrapped so their exceptions are only logged.
 */
using UnityEngine;

public class UIPopupFreeBuilder : UIPopupNotEnough
{
    private Type eventType;
    private TileObject nextObj;

    public enum Type
    {
        NEW_BUILDING,
        UPGRADE_BUILDING,
        REMOVE_OBSTACLE,
        UPGRADE_WALLS
    }

    public UIPopupFreeBuilder() { }

    public override void Open()
    {
        base.Open();

        eventType = (Type)popupData[0];
        currentObj = (TileObject)popupData[1];
        nextObj = (TileObject)popupData[2];
        price = (int)popupData[3];

        NGUITools.SetActive(openShopTreasure.gameObject, false);
        NGUITools.SetActive(finishNowPanel.gameObject, true);

        title.ProcessString("NotEnough_Title_FreeBuilder");
        UIVariables.AddVar("price", price.ToString("N0"));
        finishNowLabel.ProcessString("NotEnough_Label_FreeBuilder");
        finishNowBtnLabel.text = price.ToString();
    }

    public override void EventConfirm()
    {
        // If nextObj is already under construction, nothing happens and the popup stays open.
        if (nextObj.isInConstruction)
            return;

        if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, price))
        {
            // Case for when currentObj is still being built: walls finish currentObj directly,
            // while other types hand the builder over to nextObj.
            if (currentObj != null && currentObj.isInConstruction)
            {
                if (eventType == Type.UPGRADE_WALLS)
                {
                    if (currentObj != null)
                    {
                        try
                        {
                            Director.Instance.currentScreen.ItemFinishBuilding(currentObj.gameObject);
                        }
                        catch(System.ArgumentNullException e1)
                        {
                            Debug.LogError("ArgumentNullException " + e1.ToString());
                        }
                        catch (System.Exception e2)
                        {
                            Debug.LogError("Second ArgumentNullException " + e2.ToString());
                        }
                    }
                }
                else
                {
                    // When the next level needs build time, the builder is retargeted from
                    // currentObj to nextObj. When it needs none, currentObj is finished through
                    // the screen instead.
                    if (!nextObj.IsNoBuildTimeNextLevel(eventType == Type.UPGRADE_BUILDING) && currentObj.isInConstruction)
                    {
                        try
                        {
                            Director.Instance.currentScreen.BuilderNewTarget(currentObj, nextObj);
                        }
                        catch(System.ArgumentNullException e1)
                        {
                            Debug.LogError("ArgumentNullException " + e1.ToString());
                        }
                        catch (System.Exception e2)
                        {
                            Debug.LogError("Second ArgumentNullException " + e2.ToString());
                        }

                    }
                    else if (currentObj != null)
                    {
                        try
                        {
                            Director.Instance.currentScreen.ItemFinishBuilding(currentObj.gameObject);    
                        }
                        catch (System.ArgumentNullException e1)
                        {
                            Debug.LogError("ArgumentNullException " + e1.ToString());
                        }
                        catch (System.Exception e2)
                        {
                            Debug.LogError("Second ArgumentNullException " + e2.ToString());
                        }
                    }
                }
            }
            else if (eventType == Type.UPGRADE_WALLS)
            {   
                if (currentObj != null)
                {
                    try
                    {
                        Director.Instance.currentScreen.ItemFinishBuilding(currentObj.gameObject);
                    }
                    catch (System.ArgumentNullException e1)
                    {
                        Debug.LogError("ArgumentNullException " + e1.ToString());
                    }
                    catch (System.Exception e2)
                    {
                        Debug.LogError("Second ArgumentNullException " + e2.ToString());
                    }
                }
            }
            else
            {
                // When currentObj isn't under construction, a builder is activated on nextObj only
                // if its next level has build time.
                if (!nextObj.IsNoBuildTimeNextLevel(eventType == Type.UPGRADE_BUILDING))
                {   
                    try
                    {
                        Director.Instance.CurrentScreen.ActiveBuilder(nextObj);
                    }
                    catch(System.ArgumentNullException e1)
                    {
                        Debug.LogError("ArgumentNullException " + e1.ToString());
                    }
                    catch (System.Exception e2)
                    {
                        Debug.LogError("Second ArgumentNullException " + e2.ToString());
                    }
                }
            }
            
            // Gems are charged only here, and only while currentObj is still under construction
            // after the screen calls above.
            if (currentObj != null && currentObj.isInConstruction)
            {
                HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, price);
                currentObj.FinishBuilding(false, true);
                try
                {
                    GemTracking.AddGemUsed(GemTracking.FINISH_BUILDING, price, HUDUser.Instance.GetGem(), "building: " + currentObj.type.ToString() + " | level:" + currentObj.level);
                }
                catch(System.ArgumentNullException e1)
                {
                    Debug.LogError("ArgumentNullException " + e1.ToString());
                }
                catch (System.Exception e2)
                {
                    Debug.LogError("Second ArgumentNullException " + e2.ToString());
                }
            }

            // Set before the action below starts.
            nextObj.hadBuilder = true;

            switch (eventType)
            {
                case Type.NEW_BUILDING:
                    nextObj.Purchase();                    
                    break;
                case Type.UPGRADE_BUILDING:
                    nextObj.DoUpgrade();
                    break;
                case Type.REMOVE_OBSTACLE:
                    (nextObj as Obstacle).Remove(nextObj);
                    break;
                case Type.UPGRADE_WALLS:
                    ObjectManager.Instance.wallMover.UpgradeWalls();
                    break;
            }

            UIPopup.Instance.CloseAll();
        }
        else
        {
            UIPopup.Instance.CloseAllNoAnimation();
            UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE);
        }
    }
}
