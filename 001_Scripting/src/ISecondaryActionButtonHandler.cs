/*
 * Role that handles the secondary action button, given the character update context and that
 * button's input.
 */
using UnityEngine;
 
public interface ISecondaryActionButtonHandler {
    void HandleSecondaryActionButton(ICharacterUpdateContext context, IButtonInput buttonInput);
}
