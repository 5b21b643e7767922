// Grafico a linee di Chart.js, chiamato da MetricsDashboard
window.createLineChart = (canvasId, series, options) => {
    const canvas = document.getElementById(canvasId);
    Chart.getChart(canvas)?.destroy();
    new Chart(canvas, { type: 'line', data: series, options: options });
};
