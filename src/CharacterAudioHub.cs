/*
 * Per-character set of voice and reaction sound effects, assigned in the Inspector and carrying no
 * behaviour of its own.
 */
using UnityEngine;

public class CharacterAudioHub : MonoBehaviour
{
	public SAEffect annoyedGrunt;
	public SAEffect anticipation;
	public SAEffect disgusted;
	public SAEffect dislike;
	public SAEffect eating;
	public SAEffect feelNice;
	public SAEffect feelReallyNice;
	public SAEffect happyEvolution;
	public SAEffect hurtGrunt;
	public SAEffect jumpGrunt;
	public SAEffect powerup;
	public SAEffect puke;
	public SAEffect singing;
	public SAEffect surprisedHappy;
	public SAEffect surprisedScared;
	public SAEffect tickledLaugh;
	public SAEffect yummy;
}
