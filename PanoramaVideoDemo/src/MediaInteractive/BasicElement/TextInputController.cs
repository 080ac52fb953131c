/*
 * Links a pointer ray to a TextMeshPro input field. Binding the ray focuses the field, shows the
 * indicator, puts the caret at the end and pauses rig input. Deselecting, submitting, unbinding or
 * disabling the field undoes all of that. Text edits are re-raised as the parameterless
 * textChanged event.
 */
using GalvaRio.CustomInput;
using PanoramaVideoDemo;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
	public class TextInputController : MonoBehaviour
	{
		[SerializeField] private TMPro.TMP_InputField_Modified inputField;
		[SerializeField] private RayInputReaction rayInputReaction;
		[SerializeField] private GameObject focusIndicator;
		[SerializeField] private TMPro.TextMeshPro placeHolderText;

		public event Action textChanged;
		private void Awake() {
			rayInputReaction.onBindEvent.AddListener(OnRayBind);
			rayInputReaction.onUnbindEvent.AddListener(OnRayUnbind);
			inputField.onDeselect.AddListener(OnDeselect);
			inputField.onSubmit.AddListener(OnInputSubmit);
			inputField.onValueChanged.AddListener(OnTextChanged);
			focusIndicator.SetActive(false);
		}

		// A field disabled or destroyed while bound (e.g. its scene closes) releases the rig input too.
		void OnDisable() {
			// The indicator's active state doubles as the bound flag, so input is unpaused only
			// when a bind is open.
			if (focusIndicator.activeSelf) OnRayUnbind();
		}

		void OnTextChanged(string arg0) {
			textChanged?.Invoke();
		}

		void OnDeselect(string arg0) {
			OnRayUnbind();
		}
		void OnInputSubmit(string arg0) {
			OnRayUnbind();
		}

		void OnRayBind() {
			inputField.ActivateInputField();
			focusIndicator.SetActive(true);
			// Places the caret after the last character so that typing appends.
			inputField.caretPosition = inputField.text.Length;
			UserRigManager.SetInputPause(true);
		}

		/// <summary>
		/// Every exit from a bind must reach this method, or rig input stays paused.
		/// </summary>
		void OnRayUnbind() {
			inputField.DeactivateInputField(false);
			focusIndicator.SetActive(false);
			UserRigManager.SetInputPause(false);
		}

		public void SetPlaceHolderText(string newPhText) {
			placeHolderText.text = newPhText;
		}

		public string GetText() {
			return inputField.text;
		}

		public void ClearInputText() {
			inputField.text = string.Empty;
		}
	}
}
