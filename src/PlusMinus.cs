/*
 * Tracks press-and-hold on a button. Pointer down marks it pressed, and a fresh press sets a
 * moment 0.9 seconds ahead; pointer up clears the press. Update and pointer down both branch on
 * the object's name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PlusMinus : MonoBehaviour, IPointerDownHandler, IPointerUpHandler { 

   bool status;
   float oneclick;

   void Update(){

      // True only while the button is held and at least 0.9 seconds have passed since the press
      // began.
      if(status && Time.time > oneclick){
         switch(this.gameObject.name){
            case "PlusButton":
               break;
            case "MinusButton":
               break;
         }
      }
    
   }

   void IPointerDownHandler.OnPointerDown(PointerEventData eventData){

      // Setting the time only on a fresh press keeps repeated down events from pushing the moment
      // back.
      if(!status){
          oneclick = Time.time + 0.9f;
      }

      status = true; 
      switch(this.gameObject.name){
         case "PlusButton":
            break;
         case "MinusButton":
            break;
      }
      
   }

   void IPointerUpHandler.OnPointerUp(PointerEventData eventData){
      status = false;
   }             

}
