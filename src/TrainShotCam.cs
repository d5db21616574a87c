using UnityEngine;

public class TrainShotCam : MonoBehaviour {

	//User Variables
	//First Row
	public float v00;
	public float v01;
	public float v02;
	public float v03;
	//Second Row
	public float v10;
	public float v11;
	public float v12;
	public float v13;
	//Third Row
	public float v20;
	public float v21;
	public float v22;
	public float v23;
	//Fourth Row
	public float v30;
	public float v31;
	public float v32;
	public float v33;


	// Use this for initialization
	void Start () {
	//MSAA Adjustment
	QualitySettings.antiAliasing = 0;
	//Gets a copy of the main camera's projection matrix
	Matrix4x4  copyPMat= Camera.main.projectionMatrix;
	//Display matrix values in inspector
	v00 = copyPMat [0, 0];
	v01 = copyPMat [0, 1];
	v02 = copyPMat [0, 2];
	v03 = copyPMat [0, 3];

	v10 = copyPMat [1, 0];
	v11 = copyPMat [1, 1];
	v12 = copyPMat [1, 2];
	v13 = copyPMat [1, 3];

	v20 = copyPMat [2, 0];
	v21 = copyPMat [2, 1];
	v22 = copyPMat [2, 2];
	v23 = copyPMat [2, 3];

	v30 = copyPMat [3, 0];
	v31 = copyPMat [3, 1];
	v32 = copyPMat [3, 2];
	v33 = copyPMat [3, 3];

	//Trainshot numbers
	v02 = .3f;
	// These overwrite the values just copied, so the camera's own entries here are discarded;
	// column 2 shifts the view off-centre, column 3 adds a fixed clip-space offset.
	v03 = 1.5f;
	v12 = -.25f;
	v13 = -1.25f;
	}

	// Update is called once per frame
	void Update () {
	//Sets projection mat values
	Matrix4x4 copyPMat = Camera.main.projectionMatrix;

	// Indexing is [row, column]; all sixteen entries are replaced, so the inspector values fully
	// decide the projection and later field-of-view or aspect changes are ignored.
	copyPMat [0, 0] = v00;
	copyPMat [0, 1] = v01;
	copyPMat [0, 2] = v02;
	copyPMat [0, 3] = v03;

	copyPMat [1, 0] = v10;
	copyPMat [1, 1] = v11;
	copyPMat [1, 2] = v12;
	copyPMat [1, 3] = v13;

	copyPMat [2, 0] = v20;
	copyPMat [2, 1] = v21;
	copyPMat [2, 2] = v22;
	copyPMat [2, 3] = v23;

	copyPMat [3, 0] = v30;
	copyPMat [3, 1] = v31;
	copyPMat [3, 2] = v32;
	copyPMat [3, 3] = v33;
	//Applies projection mat to main camera
	Camera.main.projectionMatrix = copyPMat;
	}
}
