/*
 * Each decoration shows at most one child sprite, chosen by the Decorator service's per-room
 * table. On enable it registers by name in a static queue, finds its room, adds a -1 entry if none
 * exists, then refreshes the visible child.
 */
using System.Collections.Generic;
using UnityEngine;
using Naninovel;

public class Decoration : MonoBehaviour
{

    Decorator DecoratorService;
    string roomName;

    void Start()
    {

        DecoratorService = Engine.GetService<Decorator>();

    }

    void OnEnable()
    {

        Decorator.decorationQueue[gameObject.name] = this;

        Transform tempParent = gameObject.transform;

        // The climb starts at the parent and stops at a Room-tagged ancestor, so the object must
        // sit under one.
        do
        {
            tempParent = tempParent.parent;

        } while (tempParent.tag != "Room");

        roomName = tempParent.name;

        Debug.Log("roomName: " + roomName);

        if (roomName == null)
        {
            Debug.Log("WTF???");
        }

        generateSlot();
        refreshDisplayedOption();

        //  tempParent is the ROOM
        //  Variable: RoomName


    }

    void OnDisable()
    {

        Decorator.decorationQueue.Remove(gameObject.name);

    }

    public void generateSlot() {

        // OnEnable runs before Start, so the service may not be cached yet on the first enable.
        if (DecoratorService == null)
        {

            DecoratorService = Engine.GetService<Decorator>();

        }

        if (DecoratorService.checkDecorationExistence(roomName, gameObject.name))
        {
            return;
        }

        DecoratorService.addNewDecoration(roomName, gameObject.name, -1);


    }

    public void refreshDisplayedOption() {

        //  Turn Off Display
        foreach(Transform child in this.gameObject.transform)
        {

            child.GetComponent<SpriteRenderer>().enabled = false;

        }

        //  Turn On Display
        Debug.Log("Decoration refreshed: " + roomName + ", " + gameObject.name);
        // A stored 2 shows the third child, and -1 leaves every child hidden; each child needs a
        // SpriteRenderer.
        if (Decorator.decorationMaster[roomName][gameObject.name] >= 0)
        {
            
            //  0 = Off, Larger Than 0 = On
            //  -1 = hasn't entered the scene yet
            this.gameObject.transform.GetChild(Decorator.decorationMaster[roomName][gameObject.name]).GetComponent<SpriteRenderer>().enabled = true;

        }



    }

}
