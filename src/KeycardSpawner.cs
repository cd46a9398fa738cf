using UnityEngine;
using DG.Tweening;

public class KeycardSpawner : MonoBehaviour
{
    public GameObject ArrowPrefab;

    private float startX;
    private float offsetX = 100;

    private void OnEnable()
    {
        startX = transform.localPosition.x;
    }

    private void Update()
    {
        float dist = transform.localPosition.x - startX;

        // Uses the absolute distance, and each arrow is placed 100 further along the way the card
        // moves, so arrows follow the card either way.
        if (Mathf.Abs(dist) >= offsetX)
        {
            SpawnArrow(startX + Mathf.Sign(dist) * offsetX);
            startX += Mathf.Sign(dist) * offsetX;
        }
    }

    private void SpawnArrow(float xPos)
    {
        GameObject arrow = Instantiate(ArrowPrefab);
        arrow.name = "Arrow";
        arrow.transform.SetParent(transform.parent);
        // Pushed 0.1 further in z so the arrow sorts behind the card.
        arrow.transform.localPosition = new Vector3(xPos, transform.localPosition.y, transform.localPosition.z + 0.1f);
        arrow.transform.localScale = Vector3.one;

        // Each arrow shrinks to nothing over half a second and then destroys itself.
        arrow.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InOutCubic).OnComplete(() => DestroyObject(arrow));
    }

    private void DestroyObject(GameObject obj)
    {
        Destroy(obj);
    }
}
