using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class GameUI_GroundTypesScreen : MonoBehaviour
{
	public GameObject groundTypesScreenUI;
	public Animator groundTypesScreenAnimator;
	public Transform groundTypesContainer;
	public int[] groundTypeOrder;
	[Header("Prefabs")]
	public GameObject prefab_ground_type_panel;

	private bool closing = false;

	public void _Start()
	{
		// The root is activated once here; later Show and Hide only drive the animator.
		groundTypesScreenUI.SetActive( true );

		Hide();
	}

	public void Show()
	{
		populate();
		groundTypesScreenAnimator.SetBool( "onscreen" , true );
	}

	public void Hide()
	{
		groundTypesScreenAnimator.SetBool( "onscreen" , false );
	}

	private void populate()
	{

		 
		// Delete existing ground type panels (theoretically there shouldn't be anything to delete, but to be safe)
		RectTransform containerRect = groundTypesContainer.GetComponent<RectTransform>();
		// Walks backwards so removing children cannot shift the indices still to visit. Destroy
		// takes effect at the end of the frame.
		for( int i = containerRect.childCount - 1; i >= 0; i-- )
		{
			Transform child = containerRect.GetChild( i );
			GameObject.Destroy( child.gameObject );
		}

		// Calculate number of enabled ground types
		GroundData gd = Game.GetInstance().groundData;
		// The count starts at 2 for the random panels at the top and bottom. For example, 3
		// enabled types give 5 panels.
		int numGroundTypesEnabled = 2; // 2 is to start with (counting the one that is always the random choice)
		for( int i = 0; i < groundTypeOrder.Length; i++ )
		{
			GroundData.GroundType gt = gd.groundTypes[groundTypeOrder[i]];

			if( gt.enabled )
			{
				numGroundTypesEnabled++;

			}

		}

		// The top panel sits at 10 + (n - 1) * 120 and each later one is 120 lower. With 5 panels
		// the positions are 490, 370, 250, 130 and 10.
		float yPos = 10 + ( numGroundTypesEnabled - 1 ) * 120;


		// Update size of container
		containerRect = groundTypesContainer.GetComponent<RectTransform>();
		// The height is a 10 margin, 120 per panel and a 10 margin. With 5 panels that is 620,
		// matching the positions above.
		containerRect.sizeDelta = new Vector2( containerRect.sizeDelta.x , 10 + numGroundTypesEnabled * 120 + 10 );

		// Add the random ground type
		int groundTypeNum_rand = groundTypeOrder[0];
		GroundData.GroundType gt_rand = gd.groundTypes[groundTypeNum_rand];
		// Create ground type panel
		GameObject groundTypePanelObj_rand = Instantiate( prefab_ground_type_panel );
		containerRect = groundTypePanelObj_rand.GetComponent<RectTransform>();
		containerRect.anchoredPosition = new Vector2( 0 , yPos );
		containerRect.SetParent( groundTypesContainer , false );
		// Init ground type panel with info
		GroundTypePanel groundTypePanel_rand = groundTypePanelObj_rand.GetComponent<GroundTypePanel>();
		// The two flags on a random panel mark whether it is the top or the bottom copy.
		groundTypePanel_rand.initialise( groundTypeNum_rand , gt_rand , true , false );

		yPos -= 120;

		// Add the other panels
		for( int groundTypeOrderNum = 0; groundTypeOrderNum < groundTypeOrder.Length; groundTypeOrderNum++ )
		{
			int groundTypeNum = groundTypeOrder[groundTypeOrderNum];
			GroundData.GroundType gt = gd.groundTypes[groundTypeNum];

			if( gt.enabled )
			{
				// Create ground type panel
				GameObject groundTypePanelObj = Instantiate( prefab_ground_type_panel );
				containerRect = groundTypePanelObj.GetComponent<RectTransform>();
				containerRect.anchoredPosition = new Vector2( 0 , yPos );
				containerRect.SetParent( groundTypesContainer , false );

				// Init ground type panel with info
				GroundTypePanel groundTypePanel = groundTypePanelObj.GetComponent<GroundTypePanel>();
				groundTypePanel.initialise( groundTypeNum , gt , false , false );

				yPos -= 120;
			}

		}

		// Add final random ground type panel
		// Create ground type panel
		GameObject groundTypePanelObj_rand2 = Instantiate( prefab_ground_type_panel );
		containerRect = groundTypePanelObj_rand2.GetComponent<RectTransform>();
		containerRect.anchoredPosition = new Vector2( 0 , yPos );
		containerRect.SetParent( groundTypesContainer , false );
		// Init ground type panel with info
		GroundTypePanel groundTypePanel_rand2 = groundTypePanelObj_rand2.GetComponent<GroundTypePanel>();
		groundTypePanel_rand2.initialise( groundTypeNum_rand , gt_rand , false , true );
		yPos -= 120;



	}

	public void HandleBackButton()
	{
		// Back presses in the first second of this state are ignored.
		if( Game.GetInstance().gameStateAge > 1.0f )
		{
			OnGroundTypesScreenCloseButtonPressed();
		}
	}
	
	public void OnSelectGroundType( int groundTypeNum , bool tutorial)
	{
		// The choice is stored first and acted on only after the close animation ends.
		Game.GetInstance().SetNextStartGroundType( groundTypeNum , tutorial );
		close();
	}

	public void OnGroundTypesScreenCloseButtonPressed()
	{
		if( !closing )
		{
			Game.GetInstance().PlayDefaultButtonSound();
			close();
		}
	}

	private void close()
	{
		// The closing flag stops a second close while the animation is already playing. It is
		// cleared when the disappear animation completes.
		if( !closing )
		{
			if( Game.GetInstance().gameState == Game.e_gameState.GroundTypesScreen )
			{
				groundTypesScreenAnimator.SetBool( "onscreen" , false );
				closing = true;
			}
			else
			{
				Debug.LogError( "This shouldn't happen" );
			}
		}
	}

	private void onDisappearAnimationCompleted()
	{
		closing = false;
		 
		// If we are going to a new game state
		if( Game.GetInstance().nextStartGroundType != -1     )
		{
			// NOTE: by "going to a new game state" we mean (different ground type OR different isTutorial)
			if( ( Game.GetInstance().startGroundType != Game.GetInstance().nextStartGroundType )
				||
				( Game.GetInstance().isTutorial != Game.GetInstance().nextTutorial )
				)
			{ 
				Game.GetInstance().SetGameState( Game.e_gameState.Loading );
			}
			else
			{
				// Return to the start screen
				Game.GetInstance().SetGameState( Game.e_gameState.StartScreen );
			}

		}
		else
		{
			// Return to the start screen
			Game.GetInstance().SetGameState( Game.e_gameState.StartScreen );
		}



	}

}
